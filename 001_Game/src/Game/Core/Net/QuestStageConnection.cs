/*
 * Requests one stage by sending stage_id as an integer form field; ToResponse parses the reply
 * into QuestStageResponse, and GetResponse casts it back with as.
 */
using Base;
using Base.Net;
using Base.Util;

namespace Game.Core.Net
{
	public class QuestStageConnection : BaseTokenConnection
	{
		public QuestStageConnection (int stage_id) 
		{
			url = ServerSettings.API_SERVER + "/v1/quest/stage";
			form.AddField("stage_id", stage_id);
		}
		public QuestStageResponse GetResponse ()
		{
			return responseObject as QuestStageResponse;
		}
		protected override BaseResponse ToResponse()
		{	
			return response.ToObject<QuestStageResponse>();
		}
	}
}
