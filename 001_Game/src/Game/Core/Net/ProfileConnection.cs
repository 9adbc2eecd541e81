/*
 * Requests one member's profile by sending member_id as a string form field; ToResponse parses the
 * reply into ProfileResponse, and GetResponse casts it back with as.
 */
using UnityEngine;
using Base;
using Base.Net;
using Base.Util;

namespace Game.Core.Net
{
	public class ProfileConnection : BaseTokenConnection
	{
		public ProfileConnection (string member_id) 
		{
			url = ServerSettings.API_SERVER + "/v1/profile/";
			form.AddField("member_id", member_id);
		}
		
		public ProfileResponse GetResponse ()
		{
			return responseObject as ProfileResponse;
		}
		
		protected override BaseResponse ToResponse()
		{
			return response.ToObject<ProfileResponse>();
		}
	}
}
