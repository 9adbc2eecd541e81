/*
 * Fetches recommended members with no form fields; the reply is parsed into
 * FollowRecommendsResponse and GetResponse casts the stored object back to it.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class FollowRecommendsConnection : BaseTokenConnection
	{
		public FollowRecommendsConnection()
		{
			this.url = ServerSettings.API_SERVER + "/v1/follow/recommends";
		}

		public FollowRecommendsResponse GetResponse()
		{
			return base.responseObject as FollowRecommendsResponse;
		}

		protected override BaseResponse ToResponse()
		{
			BaseResponse result = JsonUtil.ToObject<FollowRecommendsResponse>(this.response);
			return result;
		}
	}
}
