/*
 * Returns the result of a purchase: soul_convert as a string plus the granted character, item and
 * member item data.
 */
using System;

namespace Game.Core.Net
{
	[Serializable]
	public class ShopBuyResponse : BaseResponse
	{
		public string soul_convert;
		public PresentCharacterData characters;
		public ItemResponseData items;
		public MemberItemResponseData[] member_items;
	}
}
