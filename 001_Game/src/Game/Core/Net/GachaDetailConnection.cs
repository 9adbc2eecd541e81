/*
 * Requests one gacha's details by management id, sent as an integer form field, and parses the
 * reply into GachaDetailResponse for GetResponse to return.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class GachaDetailConnection : BaseTokenConnection
	{
		public GachaDetailConnection(int gachaManagementId)
		{
			this.url = ServerSettings.API_SERVER + "/v1/gacha/detail";
			this.form.AddField("gacha_management_id", gachaManagementId);
		}

		public GachaDetailResponse GetResponse()
		{
			return base.responseObject as GachaDetailResponse;
		}

		protected override BaseResponse ToResponse()
		{
			BaseResponse result = JsonUtil.ToObject<GachaDetailResponse>(this.response);
			return result;
		}
	}
}
