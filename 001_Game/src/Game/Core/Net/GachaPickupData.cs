/*
 * Pickup entry: a data id and a kind, both as strings.
 */
using System;

namespace Game.Core.Net
{
	[Serializable]
	public class GachaPickupData
	{
		public string data_id;

		public string kind;
	}
}
