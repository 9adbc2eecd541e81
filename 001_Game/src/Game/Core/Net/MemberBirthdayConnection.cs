/*
 * Sends the given birthday string as the "birthday" form field to the member birthday endpoint;
 * the reply is parsed as a plain BaseResponse, which GetResponse returns uncast.
 */
using UnityEngine;
using Base;
using Base.Net;
using Base.Util;

namespace Game.Core.Net
{
	public class MemberBirthdayConnection : BaseTokenConnection
	{
		public MemberBirthdayConnection (string birthday)  
		{
			url = ServerSettings.API_SERVER + "/v1/member/birthday";
			form.AddField("birthday", birthday);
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
