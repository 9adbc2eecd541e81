/*
 * Looks up a member by the rid value, sent as the only form field, and parses the reply into
 * FollowSearchResponse, whose other field holds one member record.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class FollowSearchConnection : BaseTokenConnection
	{
		public FollowSearchConnection(string rid)
		{
			this.url = ServerSettings.API_SERVER + "/v1/follow/search";
			this.form.AddField("rid", rid);
		}

		public FollowSearchResponse GetResponse()
		{
			return base.responseObject as FollowSearchResponse;
		}

		protected override BaseResponse ToResponse()
		{
			BaseResponse result = JsonUtil.ToObject<FollowSearchResponse>(this.response);
			return result;
		}
	}
}
