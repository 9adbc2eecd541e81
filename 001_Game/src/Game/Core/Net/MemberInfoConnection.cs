/*
 * Fetches from the member info endpoint with no form fields and parses the reply as a plain
 * BaseResponse, which GetResponse returns uncast.
 */
using UnityEngine;
using Base;
using Base.Net;
using Base.Util;

namespace Game.Core.Net
{
	public class MemberInfoConnection : BaseTokenConnection
	{
		public MemberInfoConnection () 
		{
			url = ServerSettings.API_SERVER + "/v1/member/info";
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
