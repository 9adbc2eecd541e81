/*
 * Draw weights per reality tier and for items, each held as text.
 */
using System;

namespace Game.Core.Net
{
	[Serializable]
	public class GachaRealityWeightsData
	{
		public string rea3_weight;

		public string rea4_weight;

		public string rea5_weight;

		public string item_weight;
	}
}
