/*
 * Sends a follow request for one member id to the follow endpoint and parses the reply as a bare
 * BaseResponse.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class FollowConnection : BaseTokenConnection
	{
		public FollowConnection(string member_id)
		{
			this.url = ServerSettings.API_SERVER + "/v1/follow/follow";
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
