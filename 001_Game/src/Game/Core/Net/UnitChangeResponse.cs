/*
 * Carries only the changed team, in UnitListResponse.UnitData's shape.
 */
using System;

namespace Game.Core.Net
{
	[Serializable]
	public class UnitChangeResponse : BaseResponse
	{
		public UnitListResponse.UnitData unit;
	}
}
