/*
 * Items reply: a string-keyed table of item data, plus the member's own items split into five
 * arrays by category.
 */
using System;
using Game.Core.Net;
using System.Collections.Generic;

namespace Game.Core.Net
{
	[System.Serializable]
	public class MemberItemsResponse : BaseResponse
	{
		public Dictionary<string, ItemResponseData> items;
		public MemberItetms member_items;


		[System.Serializable]
		public class MemberItetms 
		{
			public MemberItemResponseData[] use;
			public MemberItemResponseData[] buildup;
			public MemberItemResponseData[] medal;
			public MemberItemResponseData[] race;
			/// <summary>
			/// The @ prefix lets the C# keyword event serve as the field name, so it matches an
			/// "event" key.
			/// </summary>
			public MemberItemResponseData[] @event;
		}
	}
}
