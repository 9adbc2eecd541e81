/*
 * Chooses which team number is current by posting no as an int, and parses the reply into
 * UnitChangeCurrentResponse.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class UnitChangeCurrentConnection : BaseTokenConnection
	{
		public UnitChangeCurrentConnection(int no)
		{
			this.url = ServerSettings.API_SERVER + "/v1/unit/change_current";
			this.form.AddField("no", no);
		}

		public UnitChangeCurrentResponse GetResponse()
		{
			return this.responseObject as UnitChangeCurrentResponse;
		}

		protected override BaseResponse ToResponse()
		{
			return JsonUtil.ToObject<UnitChangeCurrentResponse>(this.response);
		}
	}
}
