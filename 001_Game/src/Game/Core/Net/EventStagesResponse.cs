/*
 * Reply listing an event area's stages. The area comes as EventDetailData and each stage as
 * EventStagesData, whose flags, counts and dates are all strings, including three separate mission
 * flags.
 */
using System;

namespace Game.Core.Net
{
	[Serializable]
	public class EventStagesData
	{
		public string id;

		public string name;

		public string num;

		public string content;

		public string image_path;

		public string mode;

		public string can_play;

		public string flg_new;

		public string flg_clear;

		public string flg_mission1;

		public string flg_mission2;

		public string flg_mission3;

		public string last_played_on;
	}

	[Serializable]
	public class EventStagesResponse : BaseResponse
	{
		public EventDetailData event_area;

		public EventStagesData[] stages;
	}
}
