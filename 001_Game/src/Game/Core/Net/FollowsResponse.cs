/*
 * Followed members as FollowResponseData entries plus a string-keyed character map.
 */
using System;
using System.Collections.Generic;

namespace Game.Core.Net
{
	[Serializable]
	public class FollowsResponse : BaseResponse
	{
		public FollowResponseData[] follows;

		public Dictionary<string, FriendCharacterResponseData> characters;
	}
}
