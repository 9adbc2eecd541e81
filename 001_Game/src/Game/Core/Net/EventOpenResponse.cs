/*
 * Reply type for opening an event area, adding no fields to BaseResponse.
 */
using System;

namespace Game.Core.Net
{
	[Serializable]
	public class EventOpenResponse : BaseResponse
	{
	}
}
