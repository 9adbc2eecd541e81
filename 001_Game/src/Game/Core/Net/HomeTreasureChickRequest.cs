/*
 * Holds the treasure chick reply: the reward's kind, id and count as strings, the updated status
 * string, and string-keyed character and item tables.
 */
using System;
using System.Collections.Generic;

namespace Game.Core.Net
{
	[System.Serializable]
	public class HomeTreasureChickResponse : BaseResponse
	{
		public RewardResponseData treasure_chick;
		public string treasure_chick_on;
		public Dictionary<string,PresentCharacterData> characters;
		public Dictionary<string,ItemResponseData> items;
	}


	[System.Serializable]
	public class RewardResponseData : BaseResponse
	{
		public string data_id;
		public string data_kind;
		public string data_num;
	}
}
