/*
 * Posts a button id to the member button endpoint and reads the reply as a plain BaseResponse with
 * no fields of its own.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class ButtonPushConnection : BaseTokenConnection
	{
		public ButtonPushConnection(string id)
		{
			this.url = ServerSettings.API_SERVER + "/v1/member/button";
			this.form.AddField("button_id", id);
		}

		public BaseResponse GetResponse()
		{
			return base.responseObject;
		}

		protected override BaseResponse ToResponse()
		{
			BaseResponse result = JsonUtil.ToObject<BaseResponse>(this.response);
			return result;
		}
	}
}
