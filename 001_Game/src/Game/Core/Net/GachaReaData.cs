/*
 * Character entry in a reality pool, with bonus fields and gacha_rate as text.
 */
using System;

namespace Game.Core.Net
{
	[Serializable]
	public class GachaReaData
	{
		public string character_id;

		public string bonus_text;

		public string bonus_item_id;

		public string bonus_item_num;

		public string gacha_rate;
	}
}
