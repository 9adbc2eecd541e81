/*
 * Light bulb reply: a reward, the light_bulb_on value as text, and string-keyed items.
 */
using System;
using System.Collections.Generic;

namespace Game.Core.Net
{
	[Serializable]
	public class HomeLightBulbResponse : BaseResponse
	{
		public RewardResponseData light_bulb;

		public string light_bulb_on;

		public Dictionary<string, ItemResponseData> items;
	}
}
