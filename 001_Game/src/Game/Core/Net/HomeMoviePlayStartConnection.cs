/*
 * Signals the start of a home movie play with no form fields; the reply is parsed into
 * HomeMoviePlayStartResponse holding movie_playable_on.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class HomeMoviePlayStartConnection : BaseTokenConnection
	{
		public HomeMoviePlayStartConnection()
		{
			this.url = ServerSettings.API_SERVER + "/v1/home/movie_play_start";
		}

		public HomeMoviePlayStartResponse GetResponse()
		{
			return base.responseObject as HomeMoviePlayStartResponse;
		}

		protected override BaseResponse ToResponse()
		{
			BaseResponse result = JsonUtil.ToObject<HomeMoviePlayStartResponse>(this.response);
			return result;
		}
	}
}
