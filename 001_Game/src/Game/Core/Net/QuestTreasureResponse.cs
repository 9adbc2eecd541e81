/*
 * Every field of this response, including unit, items and stage, is a plain string.
 */
using System;

namespace Game.Core.Net
{
	[Serializable]
	public class QuestTreasureResponse : BaseResponse
	{
		public string unit;
		public string items;
		public string gimmicks;
		public string lanes;
		public string stage;
		public string log_id;
	}
}
