/*
 * Describes one event area as received from the server. Every field, including counts, seconds,
 * priority, flags and dates, is a string, so numeric or flag values must be parsed before any
 * arithmetic or comparison.
 */
using System;

namespace Game.Core.Net
{
	[Serializable]
	public class EventDetailData
	{
		public string id;

		public string name;

		public string kind;

		/// <summary>
		/// Unlike the other fields this is a string array, so an event can list several entries
		/// here.
		/// </summary>
		public string[] dows;

		public string start_on;

		public string end_on;

		public string image_path;

		public string content;

		public string news_id;

		public string need_item_id;

		public string need_item_num;

		public string open_seconds;

		public string priority;

		public string color;

		public string can_play;

		public string can_play_start_on;

		public string can_play_end_on;

		public string clear_gift_id;

		public string clear_gift_kind;

		public string clear_gift_num;

		public string clear_gift_title;

		public string flg_new;

		public string target_item_id;

		public string end_text;

		public string flg_clear;

		public string flg_complete;
	}
}
