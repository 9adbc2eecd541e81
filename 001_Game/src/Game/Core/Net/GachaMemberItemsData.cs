/*
 * Item id and count pair, both strings, same shape as GachaItemsData.
 */
using System;

namespace Game.Core.Net
{
	[Serializable]
	public class GachaMemberItemsData
	{
		public string item_id;

		public string item_num;
	}
}
