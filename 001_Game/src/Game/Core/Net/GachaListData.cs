/*
 * One gacha in the list view. Besides schedule, text and bonus fields, all strings, it maps button
 * kinds to GachaButtonKindsData and pickup entries to GachaPickupData, both with string keys; it
 * carries no pools or weights.
 */
using System;
using System.Collections.Generic;

namespace Game.Core.Net
{
	[Serializable]
	public class GachaListData
	{
		public string id;

		public string gacha_id;

		public string name;

		public string kind;

		public string count;

		public string limit_num;

		public string limit_hour;

		public string banner_path;

		public string cannon_path;

		public string news_id;

		public string start_on;

		public string end_on;

		public string start_text;

		public string end_text;

		public string sort;

		public string bonus_item_id;

		public string bonus_item_num;

		public Dictionary<string, GachaButtonKindsData> button_kinds;

		public Dictionary<string, GachaPickupData> pickup;
	}
}
