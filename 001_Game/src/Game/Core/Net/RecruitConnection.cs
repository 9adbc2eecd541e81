/*
 * Fetches recruit invitations. Unlike most connections here, it derives from BaseConnection and
 * puts the uuid and token from SaveData into the form itself.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class RecruitConnection : BaseConnection
	{
		public RecruitConnection()
		{
			this.url = ServerSettings.API_SERVER + "/v1/recruit/";
			this.form.AddField("uuid", SaveData.GetInstance().uuid);
			this.form.AddField("token", SaveData.GetInstance().token);
		}

		public RecruitResponse GetResponse()
		{
			return this.responseObject as RecruitResponse;
		}

		protected override BaseResponse ToResponse()
		{
			return JsonUtil.ToObject<RecruitResponse>(this.response);
		}
	}
}
