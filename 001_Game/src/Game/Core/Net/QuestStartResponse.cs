/*
 * Describes the payload parsed when a quest starts: the team in use, the gimmick, lane, race item,
 * boss and enemy definitions, and the stage layout that places them. Each nested class is a plain
 * [Serializable] record with public fields and no logic, so its field names and types are its
 * whole contract with the deserializer. Almost every value arrives as a string, including counts,
 * positions, distances and durations. Code that reads this response has to parse the numbers
 * itself and decide what an empty or missing value means.
 */
using System;
using System.Collections.Generic;

namespace Game.Core.Net
{
	[Serializable]
	public class QuestStartResponse : BaseResponse
	{
		/// <summary>
		/// Has the same fields as UnitListResponse.UnitData except that the leader is named
		/// leader_character here, so the two types can't be swapped without renaming that field.
		/// </summary>
		[Serializable]
		public class UnitData
		{
			public string no;
			public CharacterResponseData leader_character;
			public CharacterResponseData character1;
			public CharacterResponseData character2;
			public CharacterResponseData character3;
			public MemberItemResponseData item;
			public string total_pocket;
		}

		/// <summary>
		/// Holds five numbered effect groups, each a kind, three values and a sound, plus five
		/// animation ids, all as strings. These are fixed fields rather than an array, so a sixth
		/// group would need new fields here.
		/// </summary>
		[Serializable]
		public class GimmickData
		{
			public string name;
			public string animation_kind;
			public string animation_id1;
			public string animation_id2;
			public string animation_id3;
			public string animation_id4;
			public string animation_id5;
			public string effect_kind1;
			public string effect_value1_1;
			public string effect_value1_2;
			public string effect_value1_3;
			public string effect_sound1;
			public string effect_kind2;
			public string effect_value2_1;
			public string effect_value2_2;
			public string effect_value2_3;
			public string effect_sound2;
			public string effect_kind3;
			public string effect_value3_1;
			public string effect_value3_2;
			public string effect_value3_3;
			public string effect_sound3;
			public string effect_kind4;
			public string effect_value4_1;
			public string effect_value4_2;
			public string effect_value4_3;
			public string effect_sound4;
			public string effect_kind5;
			public string effect_value5_1;
			public string effect_value5_2;
			public string effect_value5_3;
			public string effect_sound5;
			public string target_character;
			public string advantage;
			public string position_kind;
		}

		/// <summary>
		/// Holds nine numbered values with no typed meaning; what each slot holds is decided by the
		/// code that reads it.
		/// </summary>
		[Serializable]
		public class LaneData
		{
			public string name;
			public string value1;
			public string value2;
			public string value3;
			public string value4;
			public string value5;
			public string value6;
			public string value7;
			public string value8;
			public string value9;
		}

		/// <summary>
		/// Follows the same pattern as GimmickData but with three effect groups and four animation
		/// ids, plus item fields such as max and pocket.
		/// </summary>
		[Serializable]
		public class RaceItemData
		{
			public string id;
			public string item_kind_id;
			public string name;
			public string content;
			public string max;
			public string image_path;
			public string animation_kind;
			public string animation_id1;
			public string animation_id2;
			public string animation_id3;
			public string animation_id4;
			public string effect_kind1;
			public string effect_value1_1;
			public string effect_value1_2;
			public string effect_value1_3;
			public string effect_sound1;
			public string effect_kind2;
			public string effect_value2_1;
			public string effect_value2_2;
			public string effect_value2_3;
			public string effect_sound2;
			public string effect_kind3;
			public string effect_value3_1;
			public string effect_value3_2;
			public string effect_value3_3;
			public string effect_sound3;
			public string target_character;
			public string advantage;
			public string position_kind;
			public string pocket;
		}

		/// <summary>
		/// The placement arrays give a num and a position (or a start and end position for lanes)
		/// next to a gimmick, lane, treasure or item id. The gimmick and lane definitions
		/// themselves come in the outer string-keyed dictionaries.
		/// </summary>
		[Serializable]
		public class StageData
		{
			public string id;
			public string name;
			public string num;
			public string content;
			public string[] elements;
			public string stamina;
			public string image_path;
			public string seconds;
			public string mode;
			public StageGimmickData[] gimmicks;
			public StageLaneData[] lanes;
			public StageTreasureData[] treasures;
			public StageItemData[] items;
			public StageItemData[] count_items;
			/// <summary>
			/// Nine fixed fields give three teams of three enemy ids each; team and slot exist only
			/// in the field names, so there is no collection to loop over.
			/// </summary>
			public string team1_enemy1_id;
			public string team1_enemy2_id;
			public string team1_enemy3_id;
			public string team2_enemy1_id;
			public string team2_enemy2_id;
			public string team2_enemy3_id;
			public string team3_enemy1_id;
			public string team3_enemy2_id;
			public string team3_enemy3_id;
			public string distance;
			public string boss_id;
			public string boss_start;
			public string boss_exit;
			public string bgm;
			/// <summary>
			/// Unlike the surrounding fields, weather is a structured WeatherData object, not a
			/// string.
			/// </summary>
			public WeatherData weather;
		}

		[Serializable]
		public class StageGimmickData
		{
			public string num;
			public string position;
			public string gimmick_id;
		}

		[Serializable]
		public class StageLaneData
		{
			public string num;
			public string start_position;
			public string end_position;
			public string lane_id;
		}

		[Serializable]
		public class StageTreasureData
		{
			public string num;
			public string position;
			public string treasure_id;
		}

		[Serializable]
		public class StageItemData
		{
			public string num;
			public string position;
			public string item_id;
		}

		[Serializable]
		public class BossData
		{
			public string name;
			public string kind;
			public string hp;
			public string pattern1;
			public string pattern2;
			public string pattern3;
			public string routine;
		}

		/// <summary>
		/// Pairs parameter_ and ai_ strings with skill and personality types taken from
		/// CharacterResponseData, so a change to those nested types also changes what this response
		/// accepts.
		/// </summary>
		[Serializable]
		public class EnemyData
		{
			public string name;
			public string character_id;
			public string skill_level;
			public string parameter_dash;
			public string parameter_speed;
			public string parameter_stamina;
			public string ai_change_lane;
			public string ai_skill;
			public string ai_change_chara;
			public string ai_dash;
			public string ai_gimmick;
			public string ai_use_item;
			public string ai_avoiding_from_boss;
			public string ai_startdash;
			public string ai_treasure;
			public string item_id;
			public string reality;
			public string element;
			public string weight_class;
			public CharacterResponseData.SkillData skill;
			public CharacterResponseData.PersonalityData personality;
		}

		/// <summary>
		/// The items, gimmicks, lanes and enemies maps are keyed by string, but race_items is a
		/// plain array and has to be searched to find an entry.
		/// </summary>
		public UnitData unit;
		public Dictionary<string, ItemResponseData> items;
		public Dictionary<string, GimmickData> gimmicks;
		public Dictionary<string, LaneData> lanes;
		public RaceItemData[] race_items;
		public StageData stage;
		public BossData boss;
		public Dictionary<string, EnemyData> enemies;
		public string log_id;
		public EventDetailData event_areas;
	}
}
