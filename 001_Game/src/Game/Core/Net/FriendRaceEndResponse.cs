/*
 * Friend race result: opponent records reusing the arena player type, a first meeting count as
 * text, and updated items keyed by string.
 */
using Game.Core.Net;
using System;
using System.Collections.Generic;

namespace Game.Core.Net
{
	[Serializable]
	public class FriendRaceEndResponse : BaseResponse
	{
		public ArenaStartResponse.OtherPlayerInfo[] not_follow_members;

		public string num_first_meeting;

		public Dictionary<string, ItemResponseData> items;
	}
}
