/*
 * Mission claim reply: counts kept as strings, plus the character and member item arrays that
 * MissionGetConnection passes to the player data.
 */
using System;
using Game.Core.Net;

namespace Game.Core.Net
{
	[System.Serializable]
	public class MissionGetResponse : BaseResponse
	{
		public string taked_num;
		public string failed_num;
		public string failed_reward_num;
		public string soul_convert;
		public MemberItemResponseData[] member_items;
		public CharacterResponseData[] characters;
	}

}
