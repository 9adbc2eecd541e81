/*
 * Profile reply that reuses nested types from other responses: one unit from UnitListResponse and
 * an array of collections from CollectionResponse, next to a ProfileResponseData of stats.
 */
using System;
using Game.Core.Net;

namespace Game.Core.Net
{
	/**
	*	ユーザー詳細画面のプロフィール情報のレスポンス
	*/
	[System.Serializable]
	public class ProfileResponse : BaseResponse
	{
		public ProfileResponseData profile;
		public UnitListResponse.UnitData unit;
		public CollectionResponse.MemberCollection[] member_collections;
	}
	
	[System.Serializable]
	public class ProfileResponseData
	{
		/// <summary>
		/// All stats, counts, flags and follow data arrive as strings, so numeric use needs parsing
		/// first.
		/// </summary>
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
		public string num_multi_clear;
		public string num_multi_win;
		public string num_trophy;
		public string flg_follow;
		public string flg_follower;
		public string max_follow;
		public string training_limit;
		public string arena_rank;
		public string dash_time;
		public string trophy;
	}
}
