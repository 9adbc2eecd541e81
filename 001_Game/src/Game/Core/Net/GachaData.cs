/*
 * Full gacha definition returned inside GachaDetailResponse: schedule and view window as strings,
 * character pools per reality, item entries and per-reality weights.
 */
using System;

namespace Game.Core.Net
{
	[Serializable]
	public class GachaData
	{
		public string id;

		public string gacha_id;

		public string name;

		public string kind;

		public string count;

		public string limit_num;

		public string limit_hour;

		public string banner_path;

		public string cannon_path;

		public string start_on;

		public string end_on;

		public string view_start_on;

		public string view_end_on;

		public string sort;

		public GachaCharactersData characters;

		public GachaItemsData[] items;

		public GachaRealityWeightsData reality_weights;
	}
}
