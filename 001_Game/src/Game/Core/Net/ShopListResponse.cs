/*
 * Models the shop catalogue: ShopInfo groups entries into five category arrays, and the player's
 * characters and item holdings come alongside. Each ShopItemData keeps everything as strings: up
 * to five data id and count pairs, the price fields, limits, and the start and end times. Any
 * numeric or time comparison on an entry therefore needs parsing by the code that reads it.
 */
using System;
using System.Collections.Generic;

namespace Game.Core.Net
{
	[Serializable]
	public class ShopListResponse : BaseResponse
	{
		[Serializable]
		public class ShopInfo
		{
			public ShopListResponse.ShopItemData[] diamond;
			public ShopListResponse.ShopItemData[] vip;
			public ShopListResponse.ShopItemData[] bank;
			public ShopListResponse.ShopItemData[] all;
			public ShopListResponse.ShopItemData[] medal;
		}

		[Serializable]
		public class ShopItemData
		{
			public string id;
			public string kind;
			public string name;
			public string content;
			public string image_path;
			public string detail_image_path;
			public string data1_id;
			public string data1_num;
			public string data2_id;
			public string data2_num;
			public string data3_id;
			public string data3_num;
			public string data4_id;
			public string data4_num;
			public string data5_id;
			public string data5_num;
			public string limit_num;
			public string limit_span;
			public string price_type;
			public string price;
			public string price_item_id;
			public string price_item_num;
			public string start_on;
			public string end_on;
			public string sort;
			public string random_id;
			public string os_kind;
			public string stage_id;
			public string stage_name;
			public string stage_clear;
			public string count;
			public string serial_id;
			public string buy_datetime;
		}

		public ShopListResponse.ShopInfo shop;
		public string flg_age_limited;
		/// <summary>
		/// Here characters is a string-keyed dictionary, while ShopBuyResponse carries a single
		/// PresentCharacterData in the field of the same name.
		/// </summary>
		public Dictionary<string, PresentCharacterData> characters;
		public ItemResponseData items;
		public MemberItemResponseData[] member_items;
	}
}
