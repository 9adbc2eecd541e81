/*
 * Splits recruit invitations into arena and friend arrays; each entry has a room id and sender
 * details as strings, plus an int raceType.
 */
using System;

namespace Game.Core.Net
{
	[Serializable]
	public class RecruitResponse : BaseResponse
	{
		[Serializable]
		public class RecruitList
		{
			public RecruitResponse.RecruitData[] arena;
			public RecruitResponse.RecruitData[] friend;
		}

		[Serializable]
		public class RecruitData
		{
			public string room_id;
			public string sender_member_id;
			public string sender_nickname;
			public string sender_rid;
			public int raceType;
		}

		public RecruitResponse.RecruitList recruits;
	}
}
