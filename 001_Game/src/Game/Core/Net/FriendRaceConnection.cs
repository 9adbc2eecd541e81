/*
 * Requests friend race data with no form fields and parses the reply into FriendRaceResponse,
 * holding courses and stamps.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class FriendRaceConnection : BaseTokenConnection
	{
		public FriendRaceConnection()
		{
			this.url = ServerSettings.API_SERVER + "/v1/friend_race/";
		}

		public FriendRaceResponse GetResponse()
		{
			return base.responseObject as FriendRaceResponse;
		}

		protected override BaseResponse ToResponse()
		{
			BaseResponse result = JsonUtil.ToObject<FriendRaceResponse>(this.response);
			return result;
		}
	}
}
