/*
 * Holds the takeover details as three unparsed strings: code, pass and until.
 */
using System;

namespace Game.Core.Net
{
	[Serializable]
	public class TakeoverResponse : BaseResponse
	{
		[Serializable]
		public class TakeoverData
		{
			public string code;
			public string pass;
			public string until;
		}

		public TakeoverResponse.TakeoverData takeover;
	}
}
