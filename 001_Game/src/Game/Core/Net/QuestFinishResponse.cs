/*
 * Result of finishing a quest: character and item tables, a ResultData summary, treasure outcomes,
 * and a string-to-string item_overflow map.
 */
using System;
using Game.Core.Net;
using System.Collections.Generic;

namespace Game.Core.Net
{
	/**
	*	QuestFinish Response
	*/
	[System.Serializable]
	public class QuestFinishResponse : BaseResponse
	{
		public Dictionary<string,CharacterResponseData> characters;
		public Dictionary<string,ItemResponseData> items;
		public ResultData result;
		public TreasureData[] treasures;
		public Dictionary<string,string> item_overflow;


		[System.Serializable]
		public class ResultData
		{
			/// <summary>
			/// ResultData repeats one block per mission slot, 1 to 3, each with old and new flags,
			/// content text, and a kind, id and count triple; every value is a string.
			/// </summary>
			public string	id;
			public string	flg_clear;
			public string	area_name;
			public string	stage_name;
			public string	clear_content;
			public string	clear_exp;
			public string	goal_gift_kind;
			public string	goal_gift_id;
			public string	goal_gift_num;
			public string	old_coin;
			public string	this_time;
			public string	best_time;
			public string	boost_item_id_4_coin;
			public string	boost_item_id_4_exp;
			public string	boost_item_id_4_item;
			public string	flg_mission1_old;
			public string	flg_mission1_new;
			public string	mission1_content;
			public string	mission1_kind;
			public string	mission1_id;
			public string	mission1_num;
			public string	flg_mission2_old;
			public string	flg_mission2_new;
			public string	mission2_content;
			public string	mission2_kind;
			public string	mission2_id;
			public string	mission2_num;
			public string	flg_mission3_old;
			public string	flg_mission3_new;
			public string	mission3_content;
			public string	mission3_kind;
			public string	mission3_id;
			public string	mission3_num;
		}

		[System.Serializable]
		public class TreasureData
		{
			/// <summary>
			/// Each treasure entry pairs a success flag with an item id, an item count and its
			/// treasure_id.
			/// </summary>
			public string	flg_success;
			public string	item_id;
			public string	item_num;
			public string	treasure_id;
		}
	}
}
