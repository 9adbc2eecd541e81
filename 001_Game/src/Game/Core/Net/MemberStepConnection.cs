/*
 * Posts to the member step endpoint with no form fields and parses the reply as a plain
 * BaseResponse, which GetResponse returns uncast.
 */
using UnityEngine;
using Base;
using Base.Net;
using Base.Util;

namespace Game.Core.Net
{
	public class MemberStepConnection : BaseTokenConnection
	{
		public MemberStepConnection () 
		{
			url = ServerSettings.API_SERVER + "/v1/member/step";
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
