/*
 * Requests takeover data with no form fields; GetResponse casts to TakeoverResponse, the same type
 * that ToResponse parses.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class TakeoverConnection : BaseTokenConnection
	{
		public TakeoverConnection()
		{
			this.url = ServerSettings.API_SERVER + "/v1/takeover/";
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
