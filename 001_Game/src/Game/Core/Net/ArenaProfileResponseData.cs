/*
 * Serializable holder for another player's profile as delivered in
 * ArenaStartResponse.OtherPlayerInfo.profile; every value, counts and flags included, is kept as a
 * string.
 */
using System;
namespace Game.Core.Net
{
	[Serializable]	public class ArenaProfileResponseData
	{
		public string id;
		public string rid;
		public string rank;
		public string last_played_on;
		public string nickname;
		public string message;
		public string login_days;
		public string total_coin;
		public string num_follow_gift_send;
		public string num_get_character;
		public string num_quest_goal;
		public string num_quert_clear_in_first;
		public string num_mulit_clear;
		public string num_trophy;
		public string flg_follow;
		public string flg_follower;
		public string dash_time;
		public string flg_first_meeting;
	}
}
