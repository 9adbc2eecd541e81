/*
 * Draws from a gacha: the management id and button kind go as integer form fields, and the reply
 * is parsed into GachaDrawResponse with results and updated characters and items.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class GachaDrawConnection : BaseTokenConnection
	{
		public GachaDrawConnection(int gacha_management_id, int button_kind)
		{
			this.url = ServerSettings.API_SERVER + "/v1/gacha/draw";
			this.form.AddField("gacha_management_id", gacha_management_id);
			this.form.AddField("button_kind", button_kind);
		}

		public GachaDrawResponse GetResponse()
		{
			return base.responseObject as GachaDrawResponse;
		}

		protected override BaseResponse ToResponse()
		{
			BaseResponse result = JsonUtil.ToObject<GachaDrawResponse>(this.response);
			return result;
		}
	}
}
