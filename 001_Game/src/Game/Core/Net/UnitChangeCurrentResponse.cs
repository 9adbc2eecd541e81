/*
 * Holds string-keyed item holdings plus the team, in UnitListResponse.UnitData's shape.
 */
using System;
using System.Collections.Generic;

namespace Game.Core.Net
{
	[Serializable]
	public class UnitChangeCurrentResponse : BaseResponse
	{
		public Dictionary<string, ItemResponseData> items;
		public UnitListResponse.UnitData unit;
	}
}
