/*
 * Calls the home light bulb endpoint with no form fields; the reply, parsed into
 * HomeLightBulbResponse, carries a reward and updated items.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class HomeLightBulbConnection : BaseTokenConnection
	{
		public HomeLightBulbConnection()
		{
			this.url = ServerSettings.API_SERVER + "/v1/home/light_bulb";
		}

		public HomeLightBulbResponse GetResponse()
		{
			return base.responseObject as HomeLightBulbResponse;
		}

		protected override BaseResponse ToResponse()
		{
			BaseResponse result = JsonUtil.ToObject<HomeLightBulbResponse>(this.response);
			return result;
		}
	}
}
