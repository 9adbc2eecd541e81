/*
 * Follower record: a shorter form of FollowResponseData without is_follow, is_follower and the
 * three per-slot character fields. All values are strings.
 */
using System;

namespace Game.Core.Net
{
	[Serializable]
	public class FollowersResponseData
	{
		public string id;

		public string rank;

		public string nickname;

		public string message;

		public string created_on;

		public string is_cross;

		public string leader_character_master_id;

		public string appearance_character_id;

		public string leader_character_level;

		public string flg_new;

		public string next_present_on;

		public string last_accessed_on;

		public string arena_rank;

		public string trophy;
	}
}
