/*
 * Requests the arena overview from /v1/arena/ and sends no form fields. The base token connection
 * makes the request, ToResponse turns the raw JSON text into an ArenaResponse, and GetResponse
 * returns that stored object. ArenaResponse and its nested classes mirror the JSON layout, so
 * field names must match the server's keys exactly. Nearly every value, numbers and flags
 * included, arrives as a string that callers must parse.
 */
using System;
using Base.Util;
using System.Collections.Generic;
using Ionic.Zlib;

namespace Game.Core.Net
{
	/* ====================
	* param : none
	* 
	* response_data(json) : ArenaResponse
	*/
	public class ArenaConnection : BaseTokenConnection
	{
		public ArenaConnection() : base()
		{
			url = ServerSettings.API_SERVER + "/v1/arena/";
		}

		/// <summary>
		/// Uses as, so it returns null when the stored object is missing or is not an
		/// ArenaResponse; callers must check for that.
		/// </summary>
		public ArenaResponse GetResponse() { return this.responseObject as ArenaResponse; }

		/// <summary>
		/// Deserializes this.response with JsonUtil. GetResponse reads the result back from
		/// responseObject, so both must use the same response type.
		/// </summary>
		protected override BaseResponse ToResponse()
		{
			return (ArenaResponse)JsonUtil.ToObject<ArenaResponse>(this.response);
		}
	}

	[Serializable]
	public class ArenaResponse : BaseResponse
	{
		[Serializable]
		public class ArenaWinRewards
		{
			public ArenaRewardData 			reward1		= null;
			public ArenaRewardData 			reward2		= null;	
			/// <summary>
			/// Unlike the first two rewards, the third can hold several entries.
			/// </summary>
			public List<ArenaRewardData> 	reward3		= null;
		}
		[Serializable]
		public class ArenaTransitionRewards
		{
			public ArenaRewardData 			reward1		= null;
			public ArenaRewardData 			reward2		= null;	
			public ArenaRewardData 			reward3		= null;
		}
		[Serializable]
		public class ArenaRewardData
		{
			public string kind;
			public string data_id;
			public string data_num;
			public string content;
		}

		[Serializable]
		public class TrophyConvertData
		{
			public string converted_trophy;
			public string item_id;
			public string item_num;
		}

		[Serializable]
		public class ArenaTransitionData
		{
			public string 					before_arena_id	= null;
			public string 					current_arena_id= null;
			public string					is_first		= null;
			public ArenaTransitionRewards 	first_reward	= null;
		}

		[Serializable]
		public class ArenaInfoData
		{
			[Serializable]
			public class WinRewardData
			{
				public string reward1_id		= null;
				/// <summary>
				/// Lower and upper bounds of the reward amounts, kept as strings like every other
				/// value here.
				/// </summary>
				public string reward1_num_lower	= null;
				public string reward1_num_upper	= null;
				public string reward2_id		= null;
				public string reward2_num_lower	= null;
				public string reward2_num_upper	= null;
				public string flg_reward3		= null;
				public string reward3_lot		= null;
			}

			[Serializable]
			public class MedalRarityWeightData
			{
				public string weight	 		= null;
				public string data_id			= null;
				public string data_num			= null;
			}

			[Serializable]
			public class MedalRarityWeights
			{
				/// <summary>
				/// Five weight slots, each holding a weight plus an item id and count.
				/// </summary>
				public MedalRarityWeightData rea1		= null;
				public MedalRarityWeightData rea2		= null;
				public MedalRarityWeightData rea3		= null;
				public MedalRarityWeightData rea4		= null;
				public MedalRarityWeightData rea5		= null;
			}

		
			public string			id					= null;
			public string 			rank				= null;
			public string 			name				= null;
			public string			color				= null;
			public string			trophy_lower		= null;
			public string			trophy_upper		= null;
			public string 			win_base_point		= null;
			public string 			lose_base_point		= null;
			public string 			chara_level_adjust	= null;
			public string 			skill_level_adjust	= null;
			public string 			matching_lower		= null;
			public string 			matching_upper		= null;
			public string 			stage1_id			= null;
			public string 			stage2_id			= null;
			public string 			stage3_id			= null;
			public string 			icon_path			= null;

			public WinRewardData  	win_reward			= null;
			/// <summary>
			/// The field name is the JSON key, so renaming it stops this data from being filled in.
			/// </summary>
			public MedalRarityWeights medal_reality_weights = null;
			public WeatherData		weather				= null;

			public string			medal_num_lower		= null;
			public string			medal_num_upper		= null;
		}

		[Serializable]
		public class StampData
		{
			public string category_id	 	= null;
			public string lace_kind 		= null;
			public string content			= null;
			public string image_path		= null;
		}
		[Serializable]
		public class CompReward
		{
			public string data_id;
			public string data_kind;
			public string data_num;
		}

		public string current_arena_id	= null;
		public string trophy 			= null;
		public ArenaWinRewards 		win_rewards;
		public TrophyConvertData 	trophy_convert;
		public ArenaTransitionData  arena_transition;
		public ArenaInfoData[] 		arena_list;
		public StampData[]			stamp;
		public CompReward 			comp_reward;

		public Dictionary<string, ItemResponseData> items;
		/// <summary>
		/// Starts as "1" and keeps that value when deserialization leaves the field untouched, for
		/// example when the server omits it.
		/// </summary>
		public string arena_open_status = "1";
		public string flg_arena_opening;

	}
}
