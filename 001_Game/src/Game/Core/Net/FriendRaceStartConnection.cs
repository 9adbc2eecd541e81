/*
 * Starts a friend race on a course with a level adjustment and up to three opponents, and parses
 * the reply into FriendRaceStartResponse.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class FriendRaceStartConnection : BaseTokenConnection
	{
		public FriendRaceStartConnection(int courseId, int charaLevelAdjust, int opponent1MemberId, int opponent2MemberId, int opponent3MemberId)
		{
			this.url = ServerSettings.API_SERVER + "/v1/friend_race/start";
			this.form.AddField("course_id", courseId);
			this.form.AddField("chara_level_adjust", charaLevelAdjust);
			this.form.AddField("opponent1_member_id", opponent1MemberId);
			// Only the first opponent is always sent; opponents 2 and 3 are skipped when 0, so (4,
			// 0, 101, 0, 0) posts course_id, chara_level_adjust and opponent1_member_id.
			if (opponent2MemberId != 0)
			{
				this.form.AddField("opponent2_member_id", opponent2MemberId);
			}
			if (opponent3MemberId != 0)
			{
				this.form.AddField("opponent3_member_id", opponent3MemberId);
			}
		}

		public FriendRaceStartResponse GetResponse()
		{
			return base.responseObject as FriendRaceStartResponse;
		}

		protected override BaseResponse ToResponse()
		{
			BaseResponse result = JsonUtil.ToObject<FriendRaceStartResponse>(this.response);
			return result;
		}
	}
}
