/*
 * Posts log_id and no, both as strings, to the quest treasure endpoint and parses the reply into
 * CharacterRankUpResponse, which GetResponse casts back with as.
 */
using Base;
using Base.Net;
using Base.Util;


namespace Game.Core.Net
{
	public class QuestTreasureConnection : BaseTokenConnection
	{
		public QuestTreasureConnection (string log_id, string no) 
		{
			url = ServerSettings.API_SERVER + "/v1/quest/treasure";
			form.AddField("log_id", log_id);
			form.AddField("no", no);
		}
		public CharacterRankUpResponse GetResponse ()
		{
			return responseObject as CharacterRankUpResponse;
		}
		protected override BaseResponse ToResponse()
		{	
			return response.ToObject<CharacterRankUpResponse>();
		}
	}
}
