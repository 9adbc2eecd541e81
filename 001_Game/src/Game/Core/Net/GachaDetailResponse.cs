/*
 * Gacha detail reply: the GachaData plus character and item maps keyed by string.
 */
using System;
using System.Collections.Generic;

namespace Game.Core.Net
{
	[Serializable]
	public class GachaDetailResponse : BaseResponse
	{
		public GachaData gacha;

		public Dictionary<string, FriendCharacterResponseData> characters;

		public Dictionary<string, ItemResponseData> items;
	}
}
