/*
 * Calls the home treasure chick endpoint with no form fields and parses the reply into
 * HomeTreasureChickResponse, which GetResponse returns through an as cast.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class HomeTreasureChickConnection : BaseTokenConnection
	{
		public HomeTreasureChickConnection()
		{
			this.url = ServerSettings.API_SERVER + "/v1/home/treasure_chick";
		}

		public HomeTreasureChickResponse GetResponse()
		{
			return base.responseObject as HomeTreasureChickResponse;
		}

		protected override BaseResponse ToResponse()
		{
			BaseResponse result = JsonUtil.ToObject<HomeTreasureChickResponse>(this.response);
			return result;
		}
	}
}
