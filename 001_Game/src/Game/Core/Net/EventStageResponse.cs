/*
 * Reply for a single event stage: its quest stage data, item and character maps, and the enclosing
 * event area.
 */
using System;
using System.Collections.Generic;

namespace Game.Core.Net
{
	[Serializable]
	public class EventStageResponse : BaseResponse
	{
		public QuestStagesResponseData stage;

		public Dictionary<string, ItemResponseData> items;

		public Dictionary<string, PresentCharacterData> characters;

		public EventDetailData event_area;
	}
}
