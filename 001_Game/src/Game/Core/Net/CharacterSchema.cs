/*
 * Reply shapes for the character endpoints, all extending BaseResponse. CharacterListResponse
 * holds the owned list, and CharacterResponse serves calls that return one character.
 * CharacterRankUpResponse serves evolution and level-up, adding before/after values plus changed
 * items and characters keyed by string. CharacterResponseData carries a character's stats,
 * training state, skills and evolution costs, with nested skill, leader-skill and personality
 * records. Every value is a string, so callers convert numbers, flags and times themselves.
 */
namespace Game.Core.Net
{
	using System;


	/// <summary>
	/// キャラクターレスポンス.
	/// </summary>
	[Serializable]
	public class CharacterListResponse : BaseResponse
	{
		/// <summary>
		/// 所持キャラクター一覧.
		/// </summary>
		public CharacterResponseData[] characters;
	}


	/// <summary>
	/// キャラクターレスポンス.
	/// </summary>
	[Serializable]
	public class CharacterRankUpResponse : BaseResponse
	{
		/// <summary>
		/// キャラクター.
		/// </summary>
		public CharacterResponseData character;

		/// <summary>
		/// ランクアップ状態.
		/// </summary>
		public RankUp						rankup;

		/// <summary>
		/// 変更のあったアイテム.
		/// </summary>
		public System.Collections.Generic.Dictionary<string, ItemResponseData> items;

		/// <summary>
		/// 変更のあったキャラクター.
		/// </summary>
		public System.Collections.Generic.Dictionary<string, CharacterResponseData> characters;



		/// <summary>
		/// Each stat comes as an old/new pair, such as old_rank and new_rank.
		/// </summary>
		[Serializable]
		public class RankUp
		{
			public string new_rank;
			public string old_rank;
			public string new_max_follow;
			public string old_max_follow;
			public string new_training_limit;
			public string old_training_limit;
			public string new_dash_time;
			public string old_dash_time;

			/// <summary>
			/// Rewards granted with the rank change, as RewardResponseData records.
			/// </summary>
			public RewardResponseData[] rewards;
		}
	}



	/// <summary>
	/// キャラクターレスポンス.
	/// </summary>
	[Serializable]
	public class CharacterResponse : BaseResponse
	{
		/// <summary>
		/// キャラクター.
		/// </summary>
		public CharacterResponseData character;
	}


	/// <summary>
	/// キャラクターレスポンスデータ.
	/// </summary>
	[Serializable]
	public class CharacterResponseData
	{

		public string id;
		public string appearance_character_id;
		public string name;
		public string content;
		public string reality;
		public string weight_class;
		public string element;
		public string level;
		public string exp;
		public string speed;
		public string stamina;
		public string dash;
		public string pocket;
		public string created_on;
		public string plus;
		public string stamina_plus;
		public string speed_plus;
		public string dash_plus;
		public string flg_new;
		public string flg_favorite;
		public string flg_can_race;

		/// <summary>
		/// Holds a nested TrainingCourseListResponse, unlike the plain training_course_id string
		/// beside it.
		/// </summary>
		public TrainingCourseListResponse	training_cource;
		public string						flg_training;			// トレーニング中か
		public string						training_course_id;
		public string						training_complete_on;

		/// <summary>
		/// Stats and coin cost for the next level, next to levelup_need_exp.
		/// </summary>
		public NextLevelData	next_level;
		public string			levelup_need_exp;

		/// <summary>
		/// The same SkillData shape is used for the current skill, its next level and master_skill.
		/// </summary>
		public SkillData		skill;
		public SkillData		skill_next_level;
		public SkillData		master_skill;
		public LeaderSkillData	leader_feature;
		public PersonalityData	personality;

		public string master_character_id;
		public string min_level;
		public string max_level;
		public string min_speed;
		public string step_speed;
		public string min_stamina;
		public string step_stamina;
		public string image_path;

		public string evolution_class;
		public string evolution_character_id;
		/// <summary>
		/// Nests a full CharacterResponseData, so an evolution target can carry its own evolution
		/// data in turn.
		/// </summary>
		public CharacterResponseData evolution_character;
		public string evolution_coin;
		/// <summary>
		/// Five evolution item slots, each an id/num pair with matching suffixes.
		/// </summary>
		public string evolution_item1_id;
		public string evolution_item1_num;
		public string evolution_item2_id;
		public string evolution_item2_num;
		public string evolution_item3_id;
		public string evolution_item3_num;
		public string evolution_item4_id;
		public string evolution_item4_num;
		public string evolution_item5_id;
		public string evolution_item5_num;
		public string evolution_reward_exp;


		public string skill_name;
		public string skill_content;


		/// <summary>
		/// 次レベルの詳細.
		/// </summary>
		[Serializable]
		public class NextLevelData
		{
			public string level;
			public string speed;
			public string stamina;
			public string need_coin;
			public string reward_member_exp;
		}



		/// <summary>
		/// スキルデータ.
		/// </summary>
		[Serializable]
		public class SkillData
		{
			public string id;
			public string name;
			public string content;
			public string charge_time;

			public string reality;
			public string max_level;
			public string level;
			public string animation_type;

			public string aura_activate_weight;
			public string aura_effect_id;

			/// <summary>
			/// Effects use five numbered slots: effect_idN, effectN_type and three effectN_value
			/// fields, with a matching seN sound field below.
			/// </summary>
			public string effect_id1;
			public string effect_id2;
			public string effect_id3;
			public string effect_id4;
			public string effect_id5;

			public string effect1_type;
			public string effect1_value1;
			public string effect1_value2;
			public string effect1_value3;

			public string effect2_type;
			public string effect2_value1;
			public string effect2_value2;
			public string effect2_value3;

			public string effect3_type;
			public string effect3_value1;
			public string effect3_value2;
			public string effect3_value3;

			public string effect4_type;
			public string effect4_value1;
			public string effect4_value2;
			public string effect4_value3;

			public string effect5_type;
			public string effect5_value1;
			public string effect5_value2;
			public string effect5_value3;

			public string effect_target1;
			public string effect_target2;

			public string set_item_id;
			public string last_value;
			public string step_last_value;

			public string shortening_time;
			public string step_shortening_time;

			public string wait_time;

			public string se1;
			public string se2;
			public string se3;
			public string se4;
			public string se5;

			public string need_coin;
			public string need_item_id;
			public string need_item_num;
			public string reward_member_exp;
		}



		/// <summary>
		/// リーダースキルデータ.
		/// </summary>
		[Serializable]
		public class LeaderSkillData
		{
			public string id;
			public string name;
			public string content;
			public string kind;
			public string target;
			public string effect_value;
			/// <summary>
			/// Up to two conditions, each paired with the value of the same number.
			/// </summary>
			public string condition1;
			public string condition2;
			public string condition_value1;
			public string condition_value2;
		}



		/// <summary>
		/// 性格データ.
		/// </summary>
		[Serializable]
		public class PersonalityData
		{
			public string id;
			public string name;
			public string content;
			/// <summary>
			/// Six effect kinds, each paired with the effect_value of the same number.
			/// </summary>
			public string effect_kind1;
			public string effect_kind2;
			public string effect_kind3;
			public string effect_kind4;
			public string effect_kind5;
			public string effect_kind6;
			public string effect_value1;
			public string effect_value2;
			public string effect_value3;
			public string effect_value4;
			public string effect_value5;
			public string effect_value6;
		}
	}
}
