/*
 * Movie end reply: the movie_played_reward plus character and item maps keyed by string.
 */
using System;
using System.Collections.Generic;

namespace Game.Core.Net
{
	[Serializable]
	public class HomeMoviePlayEndResponse : BaseResponse
	{
		public RewardResponseData movie_played_reward;

		public Dictionary<string, PresentCharacterData> characters;

		public Dictionary<string, ItemResponseData> items;
	}
}
