/*
 * Reply to a follow send: updated items keyed by string and a gifts block. FollowSendGifts holds
 * three entries, me, follow and cross, each an item id and count given as strings.
 */
using System;
using System.Collections.Generic;

namespace Game.Core.Net
{
	[Serializable]
	public class FollowSendResponse : BaseResponse
	{
		[Serializable]
		public class FollowSendGifts
		{
			public FollowSendResponse.FollowSendGiftData me;

			public FollowSendResponse.FollowSendGiftData follow;

			public FollowSendResponse.FollowSendGiftData cross;
		}

		[Serializable]
		public class FollowSendGiftData
		{
			public string item_id;

			public string item_num;
		}

		public Dictionary<string, ItemResponseData> items;

		public FollowSendResponse.FollowSendGifts gifts;
	}
}
