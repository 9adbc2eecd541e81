/*
 * Stage reply: string-keyed item and character tables, the stage's area, and one
 * QuestStagesResponseData. QuestStagesResponseData is also the element type of the stages array in
 * QuestAreaResponse, so changing it changes both replies.
 */
using System;
using Game.Core.Net;
using System.Collections.Generic;

namespace Game.Core.Net
{
	[System.Serializable]
	public class QuestStageResponse : BaseResponse
	{
		public Dictionary<string,ItemResponseData> items;
		public Dictionary<string,PresentCharacterData> characters;
		public QuestAreaResponseData area;
		public QuestStagesResponseData stage;
	}

	[System.Serializable]
	public class QuestStagesResponseData
	{
		public string id;
		public string name;
		public string num;
		public string clear_content;
		public string stamina;
		public string image_path;
		public string seconds;
		public string mode;
		public string[] elements;

		/// <summary>
		/// The condition and the three mission slots share one layout: content text, a key and
		/// three values; each mission slot adds a kind, id and count triple.
		/// </summary>
		public string condition_content;
		public string condition_key;
		public string condition_value1;
		public string condition_value2;
		public string condition_value3;

		public string mission1_content;
		public string mission1_key;
		public string mission1_value1;
		public string mission1_value2;
		public string mission1_value3;
		public string mission1_kind;
		public string mission1_id;
		public string mission1_num;

		public string mission2_content;
		public string mission2_key;
		public string mission2_value1;
		public string mission2_value2;
		public string mission2_value3;
		public string mission2_kind;
		public string mission2_id;
		public string mission2_num;

		public string mission3_content;
		public string mission3_key;
		public string mission3_value1;
		public string mission3_value2;
		public string mission3_value3;
		public string mission3_kind;
		public string mission3_id;
		public string mission3_num;

		public string goal_content;
		public string goal_gift_id;
		public string goal_gift_num;

		/// <summary>
		/// Player-specific state: playability, new and clear flags, one flag per mission slot and
		/// the best time, all strings except weather.
		/// </summary>
		public string can_play;
		public string flg_new;
		public string flg_clear;
		public string flg_mission1;
		public string flg_mission2;
		public string flg_mission3;
		public string best_time;
		public WeatherData weather;
	}
}
