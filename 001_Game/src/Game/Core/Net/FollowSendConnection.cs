/*
 * Posts to the follow send endpoint and parses the gifts and items of the reply into
 * FollowSendResponse.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class FollowSendConnection : BaseTokenConnection
	{
		public FollowSendConnection(string member_id)
		{
			this.url = ServerSettings.API_SERVER + "/v1/follow/send";
			// The string "0" omits member_id entirely, so FollowSendConnection("0") posts an empty
			// form; any other value is added.
			if (member_id != "0")
			{
				this.form.AddField("member_id", member_id);
			}
		}

		public FollowSendResponse GetResponse()
		{
			return base.responseObject as FollowSendResponse;
		}

		protected override BaseResponse ToResponse()
		{
			BaseResponse result = JsonUtil.ToObject<FollowSendResponse>(this.response);
			return result;
		}
	}
}
