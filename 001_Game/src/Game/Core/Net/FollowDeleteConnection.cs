/*
 * Posts a member id to the follow delete endpoint; the reply carries nothing beyond BaseResponse,
 * which GetResponse returns uncast.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class FollowDeleteConnection : BaseTokenConnection
	{
		public FollowDeleteConnection(string member_id)
		{
			this.url = ServerSettings.API_SERVER + "/v1/follow/delete";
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
