/*
 * Fetches the gacha list with no form fields and parses the reply into GachaListResponse, which
 * GetResponse returns through an as cast.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class GachaListConnection : BaseTokenConnection
	{
		public GachaListConnection()
		{
			this.url = ServerSettings.API_SERVER + "/v1/gacha/list";
		}

		public GachaListResponse GetResponse()
		{
			return base.responseObject as GachaListResponse;
		}

		protected override BaseResponse ToResponse()
		{
			BaseResponse result = JsonUtil.ToObject<GachaListResponse>(this.response);
			return result;
		}
	}
}
