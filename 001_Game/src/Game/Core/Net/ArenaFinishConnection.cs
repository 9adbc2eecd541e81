/*
 * Reports a finished arena race to /v1/arena/finish. The request is identified by log_id and
 * carries the rank, clear time and cheat value for the player, the partner and both opponents. The
 * server answers with an ArenaFinishResponse whose result holds the final ranks, goal flags and
 * trophies before and after the race. GetResponse casts with as, so it yields null if the stored
 * object is of another type.
 */
using System;
using Base.Util;
using System.Collections.Generic;
using Ionic.Zlib;

namespace Game.Core.Net
{
	/* ====================
	* param : log_id, ranks, clear times, cheat flags, used items and skills, num_spin, flg_start_dash, flg_knockdown_boss_by_myself
	* 
	* response_data(json) : ArenaFinishResponse
	*/
	public class ArenaFinishConnection : BaseTokenConnection
	{
		public ArenaFinishConnection(string log_id, 
			string rank, string partner_rank, string opponent1_rank, string opponent2_rank, 
			string clear_time, string partner_clear_time, string opponent1_clear_time, string opponent2_clear_time,
			string cheat, string partner_cheat, string opponent1_cheat, string opponent2_cheat, List<string> use_item_id, List<string> use_skill_id, int num_spin,bool flg_start_dash,bool flg_knockdown_boss_by_myself) : base()
		{
			url = ServerSettings.API_SERVER + "/v1/arena/finish";
			form.AddField("log_id",  				log_id);
			form.AddField("rank",  					rank);
			form.AddField("partner_rank",  			partner_rank);
			form.AddField("opponent1_rank",  		opponent1_rank);
			form.AddField("opponent2_rank",  		opponent2_rank);
			form.AddField("clear_time",  			clear_time);
			form.AddField("partner_clear_time",  	partner_clear_time);
			form.AddField("opponent1_clear_time",  	opponent1_clear_time);
			form.AddField("opponent2_clear_time",  	opponent2_clear_time);
			form.AddField("cheat",  				cheat);
			form.AddField("partner_cheat",  		partner_cheat);
			form.AddField("opponent1_cheat",  		opponent1_cheat);
			form.AddField("opponent2_cheat",  		opponent2_cheat);
			// Each id is posted as its own "use_item_id[]" field. A null or empty list sends no
			// field, and duplicates are sent as repeated entries.
			if (use_item_id != null) 
			{
				foreach (string item_id in use_item_id) 
				{
					form.AddField ("use_item_id[]", item_id);
				}
			}
			if (use_skill_id != null) 
			{
				foreach (string skill_id in use_skill_id) 
				{
					form.AddField ("use_skill_id[]", skill_id);
				}
			}
			form.AddField ("num_spin", num_spin);
			// Both flags are sent as 1 or 0, not as boolean text.
			form.AddField ("flg_start_dash",flg_start_dash ? 1 : 0);
			form.AddField ("flg_knockdown_boss_by_myself",flg_knockdown_boss_by_myself ? 1 : 0);
		}

		public ArenaFinishResponse GetResponse() { return this.responseObject as ArenaFinishResponse; }

		protected override BaseResponse ToResponse()
		{
			return (ArenaFinishResponse)JsonUtil.ToObject<ArenaFinishResponse>(this.response);
		}
	}

	[Serializable]
	public class ArenaFinishResponse : BaseResponse
	{
		[Serializable]
		public class ArenaResultData
		{
			public string rank;			
			public string partner_rank;
			public string opponent1_rank;
			public string opponent2_rank;
			public string flg_goal;
			public string flg_12_finish;
			public string flg_12_finish_block;
			public string before_trophy;
			public string trophy;

			/// <summary>
			/// Each entry pairs a trophy count from before the race with a profile and a unit.
			/// </summary>
			public NotFollorMemberData[] not_follow_members;
		}

		[Serializable]
		public class NotFollorMemberData
		{
			public string before_trophy;
			public ProfileResponseData profile;
			public UnitListResponse.UnitData unit;
		}

		public string is_validating;
		public string arena_open_status = "1";

		public ArenaResultData result;
	}
}
