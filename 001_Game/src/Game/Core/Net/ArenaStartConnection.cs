/*
 * Opens an arena race through /v1/arena/start. It posts the arena id, the member ids and pre-race
 * trophies of the partner and both opponents, and a reward flag. The response supplies the
 * player's unit, the item, gimmick and lane tables and the stage, reusing the quest start data
 * types. It also returns a log_id and the three other racers' profiles and units.
 */
using System;
using Base.Util;
using System.Collections.Generic;
using Ionic.Zlib;

namespace Game.Core.Net
{
	/* ====================
	* param : arena_id, member ids, before trophies, flg_reward, flg_cpu_partner, flg_cpu_opponent2
	* 
	* response_data(json) : ArenaStartResponse
	*/
	public class ArenaStartConnection : BaseTokenConnection
	{
		public ArenaStartConnection(string arena_id, string partner_member_id , string opponent1_member_id, string opponent2_member_id, string partner_before_trophy, string opponent1_before_trophy, string opponent2_before_trophy, string flg_reward, string flg_cpu_partner = null, string flg_cpu_opponent2 = null) : base()
		{
			url = ServerSettings.API_SERVER + "/v1/arena/start";
			form.AddField("arena_id",  				arena_id);
			form.AddField("partner_member_id",  	partner_member_id);
			form.AddField("opponent1_member_id",  	opponent1_member_id);
			form.AddField("opponent2_member_id",  	opponent2_member_id);
			form.AddField("partner_before_trophy",  partner_before_trophy);
			form.AddField("opponent1_before_trophy",opponent1_before_trophy);
			form.AddField("opponent2_before_trophy",opponent2_before_trophy);
			form.AddField("flg_reward", 			flg_reward);

			// A null CPU flag is left out of the form entirely rather than sent as an empty value.
			if (flg_cpu_partner != null) 
			{
				form.AddField ("flg_cpu_partner", flg_cpu_partner);
			}

			if (flg_cpu_opponent2 != null) 
			{
				form.AddField ("flg_cpu_opponent2", flg_cpu_opponent2);
			}
		}

		public ArenaStartResponse GetResponse() { return this.responseObject as ArenaStartResponse; }

		protected override BaseResponse ToResponse()
		{
			return (ArenaStartResponse)JsonUtil.ToObject<ArenaStartResponse>(this.response);
		}
	}

	[Serializable]
	public class ArenaStartResponse : BaseResponse
	{
		[Serializable]
		public class OtherPlayerInfo
		{
			public string 	before_trophy;
			public ArenaProfileResponseData 	profile;
			public UnitListResponse.UnitData unit;
		}
			
		public QuestStartResponse.UnitData unit = null;
		public Dictionary<string, ItemResponseData> items;
		public Dictionary<string, QuestStartResponse.GimmickData> gimmicks;
		public Dictionary<string, QuestStartResponse.LaneData> lanes;
		public QuestStartResponse.StageData stage;
		/// <summary>
		/// ArenaFinishConnection posts a field with this same name when the race ends.
		/// </summary>
		public string log_id;
		public string arena_open_status = "1";
		public OtherPlayerInfo partner;
		public OtherPlayerInfo opponent1;
		public OtherPlayerInfo opponent2;
	}
}
