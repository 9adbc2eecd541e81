/*
 * Posts a pass to the issue endpoint and parses a TakeoverResponse, whose takeover field holds
 * code, pass and until.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class TakeoverIssueConnection : BaseTokenConnection
	{
		public TakeoverIssueConnection(string pass)
		{
			this.url = ServerSettings.API_SERVER + "/v1/takeover/issue";
			this.form.AddField("pass", pass);
		}

		public TakeoverResponse GetResponse()
		{
			return this.responseObject as TakeoverResponse;
		}

		protected override BaseResponse ToResponse()
		{
			return JsonUtil.ToObject<TakeoverResponse>(this.response);
		}
	}
}
