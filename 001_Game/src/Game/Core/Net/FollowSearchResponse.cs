/*
 * Search reply: one member record and a string-keyed character map.
 */
using System;
using System.Collections.Generic;

namespace Game.Core.Net
{
	[Serializable]
	public class FollowSearchResponse : BaseResponse
	{
		public FollowResponseData other;

		public Dictionary<string, FriendCharacterResponseData> characters;
	}
}
