/*
 * Member profile and account state as sent by the server. Unlike the reply types around it, it
 * does not derive from BaseResponse. Every field is a string, including stamina, heal seconds,
 * coin, diamonds and the rank experience thresholds, so any arithmetic or comparison needs parsing
 * first.
 */
using System;

namespace Game.Core.Net
{
	[Serializable]
	public class MemberResponse
	{
		public string id;

		public string uuid;

		public string token;

		public string rid;

		public string exp;

		public string rank;

		public string stamina;

		public string step;

		public string arena_stamina;

		public string next_heal_seconds;

		public string next_heal_arena_seconds;

		public string need_current_rank_exp;

		public string need_next_rank_exp;

		public string nickname;

		public string message;

		public string leader_character_master_id;

		public string leader_character_level;

		public string model;

		public string device_id;

		public string coin;

		public string diamond_free;

		public string diamond_charge;

		public string login_days;

		public string refresh_token;

		public string dash_time;

		public string trophy;

		public string num_trophy;

		public string arena_rank;

		public string training_limit;

		public string max_follow;

		public string max_follower;

		public string num_follow;

		public string num_follower;

		public string tutorial_end_on;

		public string stamina_zero_campaign_from_tutorial_end_on;

		public string collection;

		public string total_charge_amount;
	}
}
