/*
 * Reply type with no fields of its own beyond BaseResponse.
 */
using System;

namespace Game.Core.Net
{
	[Serializable]
	public class StartResponse : BaseResponse
	{
		public StartResponse()
		{
		}
	}
}
