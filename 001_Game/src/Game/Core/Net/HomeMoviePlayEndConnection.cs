/*
 * Reports the end of a home movie play with no form fields and parses the reply, reward included,
 * into HomeMoviePlayEndResponse.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class HomeMoviePlayEndConnection : BaseTokenConnection
	{
		public HomeMoviePlayEndConnection()
		{
			this.url = ServerSettings.API_SERVER + "/v1/home/movie_play_end";
		}

		public HomeMoviePlayEndResponse GetResponse()
		{
			return base.responseObject as HomeMoviePlayEndResponse;
		}

		protected override BaseResponse ToResponse()
		{
			BaseResponse result = JsonUtil.ToObject<HomeMoviePlayEndResponse>(this.response);
			return result;
		}
	}
}
