/*
 * Reports the end of a friend race to the finish endpoint and parses the reply into
 * FriendRaceEndResponse. Log id, rank, flgWin and flgGoal are ints passed straight through, while
 * the two bools are turned into 0 or 1.
 */
using Base.Util;
using System.Collections.Generic;

namespace Game.Core.Net
{
	public class FriendRaceEndConnection : BaseTokenConnection
	{
		public FriendRaceEndConnection(int logID, int flgWin, int flgGoal, int rank, List<string> use_item_id, List<string> use_skill_id, int num_spin, bool flg_start_dash, bool flg_knockdown_boss_by_myself)
		{
			this.url = ServerSettings.API_SERVER + "/v1/friend_race/finish";
			this.form.AddField("log_id", logID);
			this.form.AddField("flg_win", flgWin);
			this.form.AddField("flg_goal", flgGoal);
			this.form.AddField("rank", rank);
			// Each used item and skill id becomes its own field under a [] key, in list order;
			// null or empty lists add nothing.
			if (use_item_id != null && use_item_id.Count > 0)
			{
				foreach (string current in use_item_id)
				{
					this.form.AddField("use_item_id[]", current);
				}
			}
			if (use_skill_id != null && use_skill_id.Count > 0)
			{
				foreach (string current2 in use_skill_id)
				{
					this.form.AddField("use_skill_id[]", current2);
				}
			}
			this.form.AddField("num_spin", num_spin);
			this.form.AddField("flg_start_dash", (!flg_start_dash) ? 0 : 1);
			this.form.AddField("flg_knockdown_boss_by_myself", (!flg_knockdown_boss_by_myself) ? 0 : 1);
		}

		public FriendRaceEndResponse GetResponse()
		{
			return base.responseObject as FriendRaceEndResponse;
		}

		protected override BaseResponse ToResponse()
		{
			BaseResponse result = JsonUtil.ToObject<FriendRaceEndResponse>(this.response);
			return result;
		}
	}
}
