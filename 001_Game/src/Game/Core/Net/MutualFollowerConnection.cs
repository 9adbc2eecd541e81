/*
 * Fetches mutual followers with no form fields; the reply is parsed into MutualFollowersResponse,
 * whose entries are keyed by string rather than listed.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class MutualFollowerConnection : BaseTokenConnection
	{
		public MutualFollowerConnection()
		{
			this.url = ServerSettings.API_SERVER + "/v1/follow/mutual_followers";
		}

		public MutualFollowersResponse GetResponse()
		{
			return base.responseObject as MutualFollowersResponse;
		}

		protected override BaseResponse ToResponse()
		{
			BaseResponse result = JsonUtil.ToObject<MutualFollowersResponse>(this.response);
			return result;
		}
	}
}
