/*
 * One draw button of a gacha: cost item and count, times and bonus, all strings. all_steps nests
 * the same type, keyed by string.
 */
using System;
using System.Collections.Generic;

namespace Game.Core.Net
{
	[Serializable]
	public class GachaButtonKindsData
	{
		public string gacha_id;

		public string button_kind;

		public string step;

		public string need_item_id;

		public string need_item_num;

		public string times;

		public string button_path;

		public string bonus_text;

		public string bonus_item_id;

		public string bonus_item_num;

		public Dictionary<string, GachaButtonKindsData> all_steps;
	}
}
