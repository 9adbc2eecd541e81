/*
 * Requests the member's items; ToResponse parses the reply into MemberItemsResponse, and
 * GetResponse casts it back with as, so a different stored type yields null.
 */
using UnityEngine;
using Base;
using Base.Net;
using Base.Util;

namespace Game.Core.Net
{
	public class MemberItemsConnection : BaseTokenConnection
	{
		public MemberItemsConnection () 
		{
			url = ServerSettings.API_SERVER + "/v1/member/items";
		}
		
		public MemberItemsResponse GetResponse ()
		{
			return responseObject as MemberItemsResponse;
		}
		
		protected override BaseResponse ToResponse()
		{
			return response.ToObject<MemberItemsResponse>();
		}
	}
}
