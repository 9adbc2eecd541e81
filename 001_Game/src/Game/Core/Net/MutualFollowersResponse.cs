/*
 * Mutual followers as a string-keyed map of FollowersResponseData, plus character data.
 */
using System;
using System.Collections.Generic;

namespace Game.Core.Net
{
	[Serializable]
	public class MutualFollowersResponse : BaseResponse
	{
		public Dictionary<string, FollowersResponseData> mutual_followers;

		public Dictionary<string, FriendCharacterResponseData> characters;
	}
}
