/*
 * Followers as an array of FollowersResponseData with a string-keyed character map.
 */
using System;
using System.Collections.Generic;

namespace Game.Core.Net
{
	[Serializable]
	public class FollowersResponse : BaseResponse
	{
		public FollowersResponseData[] followers;

		public Dictionary<string, FriendCharacterResponseData> characters;
	}
}
