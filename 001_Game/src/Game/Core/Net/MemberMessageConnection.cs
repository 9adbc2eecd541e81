/*
 * Sends the message text as the "message" form field to the member message endpoint; the reply is
 * parsed as a plain BaseResponse, which GetResponse returns uncast.
 */
using UnityEngine;
using Base;
using Base.Net;
using Base.Util;

namespace Game.Core.Net
{
	public class MemberMessageConnection : BaseTokenConnection
	{
		public MemberMessageConnection (string message)  
		{
			url = ServerSettings.API_SERVER + "/v1/member/message";
			form.AddField("message", message);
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
