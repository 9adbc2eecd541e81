/*
 * Posts with no form fields to the first tutorial skip endpoint; the reply is parsed as a plain
 * BaseResponse, which GetResponse returns uncast.
 */
using UnityEngine;
using Base;
using Base.Net;
using Base.Util;

namespace Game.Core.Net
{
	public class MemberTutorialSkip1Connection : BaseTokenConnection
	{
		public MemberTutorialSkip1Connection ()
		{
			url = ServerSettings.API_SERVER + "/v1/member/tutorial_skip_1";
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
