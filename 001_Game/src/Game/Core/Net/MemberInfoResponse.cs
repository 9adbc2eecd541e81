/*
 * Member info reply holding one nested object whose only field is the birthday string.
 */
using System;
using Game.Core.Net;

namespace Game.Core.Net
{
	[System.Serializable]
	public class MemberInfoResponse : BaseResponse
	{
		public MemberInfo info;

		[System.Serializable]
		public class MemberInfo
		{

			public string birthday;
		}

	}
}
