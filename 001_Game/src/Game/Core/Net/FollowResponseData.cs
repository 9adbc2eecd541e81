/*
 * One member record used by follow listings, search and recommendations. All fields are strings,
 * the is_ and flg_ ones included, and characters 1 to 3 each repeat the same trio of master id,
 * appearance id and level next to the leader character fields.
 */
using System;

namespace Game.Core.Net
{
	[Serializable]
	public class FollowResponseData
	{
		public string id;

		public string rank;

		public string nickname;

		public string message;

		public string created_on;

		public string is_cross;

		public string is_follow;

		public string is_follower;

		public string leader_character_master_id;

		public string appearance_character_id;

		public string leader_character_level;

		public string next_present_on;

		public string last_accessed_on;

		public string flg_new;

		public string arena_rank;

		public string trophy;

		public string character1_master_id;

		public string character1_appearance_character_id;

		public string character1_level;

		public string character2_master_id;

		public string character2_appearance_character_id;

		public string character2_level;

		public string character3_master_id;

		public string character3_appearance_character_id;

		public string character3_level;
	}
}
