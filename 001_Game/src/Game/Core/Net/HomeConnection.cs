/*
 * Fetches home data with no form fields and parses the JSON reply into HomeResponse for
 * GetResponse.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class HomeConnection : BaseTokenConnection
	{
		public HomeConnection()
		{
			this.url = ServerSettings.API_SERVER + "/v1/home/";
		}

		public HomeResponse GetResponse()
		{
			return base.responseObject as HomeResponse;
		}

		protected override BaseResponse ToResponse()
		{
			BaseResponse result = JsonUtil.ToObject<HomeResponse>(this.response);
			return result;
		}
	}
}
