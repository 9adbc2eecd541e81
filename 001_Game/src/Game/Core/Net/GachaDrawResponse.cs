/*
 * Draw reply: updated characters and items, one GachaResultData per result, a soul_convert value
 * and an item_overflow map, all as text.
 */
using System;
using System.Collections.Generic;

namespace Game.Core.Net
{
	[Serializable]
	public class GachaDrawResponse : BaseResponse
	{
		public Dictionary<string, CharacterResponseData> characters;

		public Dictionary<string, ItemResponseData> items;

		public GachaResultData[] results;

		public string soul_convert;

		public Dictionary<string, string> item_overflow;
	}
}
