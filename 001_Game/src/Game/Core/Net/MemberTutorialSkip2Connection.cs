/*
 * Posts with no form fields to the second tutorial skip endpoint; the reply is parsed as a plain
 * BaseResponse, which GetResponse returns uncast.
 */
using UnityEngine;
using Base;
using Base.Net;
using Base.Util;

namespace Game.Core.Net
{
	public class MemberTutorialSkip2Connection : BaseTokenConnection
	{
		public MemberTutorialSkip2Connection ()
		{
			url = ServerSettings.API_SERVER + "/v1/member/tutorial_skip_2";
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
