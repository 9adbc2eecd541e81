/*
 * Fetches the mission list; ToResponse parses the reply into MissionResponse, and GetResponse
 * casts the stored object back with as, returning null on a type mismatch.
 */
using UnityEngine;
using Base;
using Base.Net;
using Base.Util;

namespace Game.Core.Net
{
	public class MissionConnection : BaseTokenConnection
	{
		public MissionConnection () 
		{
			url = ServerSettings.API_SERVER + "/v1/mission/";
		}
		
		public MissionResponse GetResponse ()
		{
			return responseObject as MissionResponse;
		}
		
		protected override BaseResponse ToResponse()
		{
			return response.ToObject<MissionResponse>();
		}
	}
}
