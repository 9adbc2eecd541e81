/*
 * Posts a takeover code and pass to the do endpoint. The reply is parsed as plain BaseResponse, so
 * nothing beyond the base fields comes back.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class TakeoverDoConnection : BaseTokenConnection
	{
		public TakeoverDoConnection(string code, string pass)
		{
			this.url = ServerSettings.API_SERVER + "/v1/takeover/do";
			this.form.AddField("code", code);
			this.form.AddField("pass", pass);
		}

		public BaseResponse GetResponse()
		{
			return this.responseObject;
		}

		protected override BaseResponse ToResponse()
		{
			return JsonUtil.ToObject<BaseResponse>(this.response);
		}
	}
}
