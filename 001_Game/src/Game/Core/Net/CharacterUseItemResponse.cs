/*
 * Extends the rank-up reply with the items consumed, giving each item's id, remaining count and
 * used count.
 */
namespace Game.Core.Net
{
	using System;


	[Serializable]
	public class CharacterUseItemResponse : CharacterRankUpResponse
	{
		/// <summary>
		/// 消費アイテム.
		/// </summary>
		public UseItem[] used_member_items;


		[Serializable]
		public class UseItem
		{
			public string item_id;
			public string item_rest_num;
			public string item_used_num;
		}
	}
}
