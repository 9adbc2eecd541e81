/*
 * Shapes of the event area reply: event records split into dows and terms arrays, plus item
 * definitions keyed by string, member items and an area clear gift.
 */
using System;
using System.Collections.Generic;

namespace Game.Core.Net
{
	[Serializable]
	public class EventAreaData
	{
		public EventDetailData[] dows;

		public EventDetailData[] terms;
	}

	[Serializable]
	public class EventAreaResponse : BaseResponse
	{
		public EventAreaData event_areas;

		public Dictionary<string, EventItemResponseData> items;

		public MemberItemResponseData[] member_items;

		public QuestAreaClearGiftResponseData area_clear_gift;
	}
}
