/*
 * Race start reply built from the quest start types for boss, unit, gimmicks, lanes and stage,
 * plus the course, log_id as text and three opponent slots of the arena player type.
 */
using Game.Core.Net;
using System;
using System.Collections.Generic;

namespace Game.Core.Net
{
	[Serializable]
	public class FriendRaceStartResponse : BaseResponse
	{
		public QuestStartResponse.BossData boss;

		public QuestStartResponse.UnitData unit;

		public Dictionary<string, QuestStartResponse.GimmickData> gimmicks;

		public Dictionary<string, QuestStartResponse.LaneData> lanes;

		public QuestStartResponse.StageData stage;

		public string log_id;

		public FriendRaceResponse.CourseData course;

		public ArenaStartResponse.OtherPlayerInfo opponent1;

		public ArenaStartResponse.OtherPlayerInfo opponent2;

		public ArenaStartResponse.OtherPlayerInfo opponent3;
	}
}
