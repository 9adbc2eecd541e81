/*
 * Calls the skip movie play start endpoint with no form fields and parses the reply with the same
 * HomeMoviePlayStartResponse type as the normal start call.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class HomeSkipMoviePlayStartConnection : BaseTokenConnection
	{
		public HomeSkipMoviePlayStartConnection()
		{
			this.url = ServerSettings.API_SERVER + "/v1/home/skip_movie_play_start";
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
