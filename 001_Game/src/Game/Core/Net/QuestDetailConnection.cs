/*
 * Requests one stage's details by sending stage_id as an integer form field; ToResponse parses the
 * reply into QuestDetailResponse, and GetResponse casts it back with as.
 */
using UnityEngine;
using Base;
using Base.Net;
using Base.Util;


namespace Game.Core.Net
{
	public class QuestDetailConnection : BaseTokenConnection
	{
		public QuestDetailConnection (int stage_id)         
		{
			url = ServerSettings.API_SERVER + "/v1/quest/detail";
			form.AddField("stage_id", stage_id);
		}
		public QuestDetailResponse GetResponse ()
		{
			return responseObject as QuestDetailResponse;
		}
		protected override BaseResponse ToResponse()
		{	
			return response.ToObject<QuestDetailResponse>();
		}
	}
}
