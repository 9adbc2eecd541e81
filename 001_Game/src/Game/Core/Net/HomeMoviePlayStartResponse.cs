/*
 * Carries only movie_playable_on, as text, on top of BaseResponse.
 */
using System;

namespace Game.Core.Net
{
	[Serializable]
	public class HomeMoviePlayStartResponse : BaseResponse
	{
		public string movie_playable_on;
	}
}
