/*
 * Posts a member id to the unfollow endpoint and parses the reply as a bare BaseResponse, returned
 * by GetResponse without a cast.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class UnfollowConnection : BaseTokenConnection
	{
		public UnfollowConnection(string member_id)
		{
			this.url = ServerSettings.API_SERVER + "/v1/follow/unfollow";
			this.form.AddField("member_id", member_id);
		}

		public BaseResponse GetResponse()
		{
			return base.responseObject;
		}

		protected override BaseResponse ToResponse()
		{
			BaseResponse result = JsonUtil.ToObject<BaseResponse>(this.response);
			return result;
		}
	}
}
