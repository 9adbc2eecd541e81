/*
 * Posts to the member add_stamina endpoint with no form fields; the reply is parsed as a plain
 * BaseResponse, which GetResponse returns uncast.
 */
using UnityEngine;
using Base;
using Base.Net;
using Base.Util;

namespace Game.Core.Net
{
	public class MemberAddStaminaConnection : BaseTokenConnection
	{
		public MemberAddStaminaConnection () 
		{
			url = ServerSettings.API_SERVER + "/v1/member/add_stamina";
		}
		public BaseResponse GetResponse ()
		{
			return responseObject ;
		}
		protected override BaseResponse ToResponse()
		{	
			return response.ToObject<BaseResponse>();
		}
	}
}
