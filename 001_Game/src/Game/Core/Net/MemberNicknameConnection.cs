/*
 * Sends the nickname text as the "nickname" form field to the member nickname endpoint; the reply
 * is parsed as a plain BaseResponse, which GetResponse returns uncast.
 */
using UnityEngine;
using Base;
using Base.Net;
using Base.Util;

namespace Game.Core.Net
{
	public class MemberNicknameConnection : BaseTokenConnection
	{
		public MemberNicknameConnection (string nickname)  
		{
			url = ServerSettings.API_SERVER + "/v1/member/nickname";
			form.AddField("nickname", nickname);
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
