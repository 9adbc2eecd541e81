/*
 * Fetches followers with no form fields and parses the reply into FollowersResponse, returned by
 * GetResponse through an as cast.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class FollowersConnection : BaseTokenConnection
	{
		public FollowersConnection()
		{
			this.url = ServerSettings.API_SERVER + "/v1/follow/followers";
		}

		public FollowersResponse GetResponse()
		{
			return base.responseObject as FollowersResponse;
		}

		protected override BaseResponse ToResponse()
		{
			BaseResponse result = JsonUtil.ToObject<FollowersResponse>(this.response);
			return result;
		}
	}
}
