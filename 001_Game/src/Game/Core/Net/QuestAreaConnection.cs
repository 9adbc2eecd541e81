/*
 * Requests quest areas. The parameterless constructor sends no form fields, while the other adds
 * area_id as an integer field; ToResponse parses the reply into QuestAreaResponse.
 */
using Base;
using Base.Net;
using Base.Util;

namespace Game.Core.Net
{
	public class QuestAreaConnection : BaseTokenConnection
	{
		public QuestAreaConnection () 
		{
			url = ServerSettings.API_SERVER + "/v1/quest/area";
		}
		public QuestAreaConnection (int area_id) 
		{
			url = ServerSettings.API_SERVER + "/v1/quest/area";
			form.AddField("area_id", area_id);
		}
		public QuestAreaResponse GetResponse ()
		{
			return responseObject as QuestAreaResponse;
		}
		protected override BaseResponse ToResponse()
		{	
			return response.ToObject<QuestAreaResponse>();
		}
	}
}
