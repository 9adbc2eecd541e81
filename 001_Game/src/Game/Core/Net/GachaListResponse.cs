/*
 * Gacha list reply: the gachas, string-keyed character and item maps, and member_items entries.
 */
using System;
using System.Collections.Generic;

namespace Game.Core.Net
{
	[Serializable]
	public class GachaListResponse : BaseResponse
	{
		public GachaListData[] gacha_list;

		public Dictionary<string, CharacterResponseData> characters;

		public Dictionary<string, ItemResponseData> items;

		public MemberItemResponseData[] member_items;
	}
}
