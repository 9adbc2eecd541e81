/*
 * Reply to the event finish request: updated characters and items keyed by string, a ResultData
 * summary of the run, an array of treasure outcomes and an item_overflow map of string to string.
 * All leaf values are strings.
 */
using System;
using System.Collections.Generic;

namespace Game.Core.Net
{
	[Serializable]
	public class EventFinishResponse : BaseResponse
	{
		/// <summary>
		/// Run summary. Missions 1 to 3 each repeat the same seven fields (old and new flags,
		/// content, kind, id, num), so a change to one mission's shape has to be mirrored in the
		/// other two.
		/// </summary>
		[Serializable]
		public class ResultData
		{
			public string id;

			public string flg_clear;

			public string area_name;

			public string stage_name;

			public string clear_content;

			public string clear_exp;

			public string goal_gift_kind;

			public string goal_gift_id;

			public string goal_gift_num;

			public string old_coin;

			public string this_time;

			public string best_time;

			public string boost_item_id_4_coin;

			public string boost_item_id_4_exp;

			public string boost_item_id_4_item;

			public string flg_mission1_old;

			public string flg_mission1_new;

			public string mission1_content;

			public string mission1_kind;

			public string mission1_id;

			public string mission1_num;

			public string flg_mission2_old;

			public string flg_mission2_new;

			public string mission2_content;

			public string mission2_kind;

			public string mission2_id;

			public string mission2_num;

			public string flg_mission3_old;

			public string flg_mission3_new;

			public string mission3_content;

			public string mission3_kind;

			public string mission3_id;

			public string mission3_num;
		}

		/// <summary>
		/// One entry per treasure in the reply; flg_success is a string flag, and item_id, item_num
		/// and treasure_id travel with it as strings.
		/// </summary>
		[Serializable]
		public class TreasureData
		{
			public string flg_success;

			public string item_id;

			public string item_num;

			public string treasure_id;
		}

		public Dictionary<string, CharacterResponseData> characters;

		public Dictionary<string, ItemResponseData> items;

		public EventFinishResponse.ResultData result;

		public EventFinishResponse.TreasureData[] treasures;

		public Dictionary<string, string> item_overflow;
	}
}
