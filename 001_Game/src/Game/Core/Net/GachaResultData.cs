/*
 * One drawn result: character or item ids, data id and count, kind, bonus and conversion fields,
 * all strings.
 */
using System;

namespace Game.Core.Net
{
	[Serializable]
	public class GachaResultData
	{
		public string character_id;

		public string item_id;

		public string data_id;

		public string data_num;

		public string kind;

		public string bonus_text;

		public string bonus_item_id;

		public string bonus_item_num;

		public string flg_convert;

		public string plus;

		public string duplicate_value;
	}
}
