/*
 * Stage detail reply built from QuestStartResponse's nested types: gimmicks, lanes, enemies and
 * items keyed by string, plus race items, the stage and the boss.
 */
using System;
using Game.Core.Net;
using System.Collections.Generic;

namespace Game.Core.Net
{

	[System.Serializable]
	public class QuestDetailResponse : BaseResponse 
	{
		public Dictionary<string,ItemResponseData> items;
		public Dictionary<string,QuestStartResponse.GimmickData> gimmicks;
		public Dictionary<string,QuestStartResponse.LaneData> lanes;
		public QuestStartResponse.RaceItemData[] race_items;
		public QuestStartResponse.StageData stage;
		public QuestStartResponse.BossData boss;
		public Dictionary<string,QuestStartResponse.EnemyData> enemies;
	}
}
