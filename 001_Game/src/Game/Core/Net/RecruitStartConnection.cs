/*
 * Posts kind, member_ids and room_id to the recruit start endpoint. The reply is parsed only as
 * BaseResponse, so callers get just the shared base fields; member_ids is one string.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class RecruitStartConnection : BaseTokenConnection
	{
		public RecruitStartConnection(string kind, string member_ids, string room_id)
		{
			this.url = ServerSettings.API_SERVER + "/v1/recruit/start";
			this.form.AddField("kind", kind);
			this.form.AddField("member_ids", member_ids);
			this.form.AddField("room_id", room_id);
		}

		public BaseResponse GetResponse()
		{
			return this.responseObject;
		}

		protected override BaseResponse ToResponse()
		{
			return JsonUtil.ToObject<BaseResponse>(this.response);
		}
	}
}
