/*
 * Fetches followed members with no form fields; the reply is parsed into FollowsResponse, which
 * reuses FollowResponseData for each entry.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class FollowsConnection : BaseTokenConnection
	{
		public FollowsConnection()
		{
			this.url = ServerSettings.API_SERVER + "/v1/follow/follows";
		}

		public FollowsResponse GetResponse()
		{
			return base.responseObject as FollowsResponse;
		}

		protected override BaseResponse ToResponse()
		{
			BaseResponse result = JsonUtil.ToObject<FollowsResponse>(this.response);
			return result;
		}
	}
}
