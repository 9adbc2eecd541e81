/*
 * Posts the stage id as the integer form field "stage_id" to the member skip endpoint; the reply
 * is a plain BaseResponse, which GetResponse returns uncast.
 */
using UnityEngine;
using Base;
using Base.Net;
using Base.Util;

namespace Game.Core.Net
{
	public class MemberSkipConnection : BaseTokenConnection
	{
		public MemberSkipConnection (int stageId)  
		{
			url = ServerSettings.API_SERVER + "/v1/member/skip";
			form.AddField("stage_id", stageId);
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
