/*
 * Requests the member's boost items; ToResponse parses the reply into MemberBoostItemsResponse,
 * and GetResponse casts the stored object back with as, giving null if it holds another type.
 */
using UnityEngine;
using Base;
using Base.Net;
using Base.Util;

namespace Game.Core.Net
{
	public class MemberBoostItemsConnection : BaseTokenConnection
	{
		public MemberBoostItemsConnection () 
		{
			url = ServerSettings.API_SERVER + "/v1/member/boost_items";
		}
		
		public MemberBoostItemsResponse GetResponse ()
		{
			return responseObject as MemberBoostItemsResponse;
		}
		
		protected override BaseResponse ToResponse()
		{
			return response.ToObject<MemberBoostItemsResponse>();
		}
	}
}
