/*
 * Boost items reply: an array of item id and count pairs, both kept as strings.
 */
using System;
using Game.Core.Net;

namespace Game.Core.Net
{
	[System.Serializable]
	public class MemberBoostItemsResponse : BaseResponse
	{
		public MemberItemResponseData[] boost_items;
	}
}
