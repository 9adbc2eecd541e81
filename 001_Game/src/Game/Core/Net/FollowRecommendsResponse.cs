/*
 * Recommended members, each a FollowResponseData, plus a string-keyed character map.
 */
using System;
using System.Collections.Generic;

namespace Game.Core.Net
{
	[Serializable]
	public class FollowRecommendsResponse : BaseResponse
	{
		public FollowResponseData[] recommends;

		public Dictionary<string, FriendCharacterResponseData> characters;
	}
}
