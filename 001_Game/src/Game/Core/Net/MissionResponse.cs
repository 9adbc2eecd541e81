/*
 * Mission list reply: string-keyed item and friend character tables, plus the member's missions
 * split into normal, event and taked arrays of MissionResponseData.
 */
using System;
using Game.Core.Net;
using System.Collections.Generic;

namespace Game.Core.Net
{
	[System.Serializable]
	public class MissionResponse : BaseResponse
	{
		public Dictionary<string,ItemResponseData> items;
		public Dictionary<string,FriendCharacterResponseData> characters;
		public MemberMissons member_missions;


		[System.Serializable]
		public class MemberMissons 
		{
			public MissionResponseData[] normal;
			public MissionResponseData[] @event;
			public MissionResponseData[] taked;
		}
		[System.Serializable]
		public class MissionResponseData 
		{
			/// <summary>
			/// Every field is a string, including counts, flags and dates; data_kind, data_id and
			/// data_num form the same kind, id and count triple as RewardResponseData.
			/// </summary>
			public string	mission_id;
			public string	mission_kind;
			public string	mission_sort;
			public string	num;
			public string	flg_new;
			public string	flg_done;
			public string	start_on;
			public string	end_on;
			public string	taked_on;
			public string	mission_name;
			public string	mission_goal;
			public string	payload;
			public string	flg_forever;
			public string	data_kind;
			public string	data_id;
			public string   data_num;
		}
	}
}
