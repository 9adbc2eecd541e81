/*
 * Starts a quest run for stage_id with a no value and parses the reply into QuestStartResponse,
 * which GetResponse casts back with as.
 */
using Base;
using Base.Net;
using Base.Util;

namespace Game.Core.Net
{
	public class QuestStartConnection : BaseTokenConnection
	{
		public QuestStartConnection (int stage_id, int no, int boost_item_id_4_coin = 0, int boost_item_id_4_exp = 0, int boost_item_id_4_item = 0) 
		{
			url = ServerSettings.API_SERVER + "/v1/quest/start";
			form.AddField("stage_id", stage_id);
			form.AddField("no", no);
			// Boost ids are optional: 0 (the default) or any negative value leaves the field out,
			// so QuestStartConnection(5, 1, 0, 12) sends only stage_id, no and
			// boost_item_id_4_exp.
			if(boost_item_id_4_coin > 0) {
				form.AddField("boost_item_id_4_coin", boost_item_id_4_coin);
			}
			if(boost_item_id_4_exp > 0) {
				form.AddField("boost_item_id_4_exp", boost_item_id_4_exp);
			}
			if(boost_item_id_4_item > 0) {
				form.AddField("boost_item_id_4_item", boost_item_id_4_item);
			}
		}
		public QuestStartResponse GetResponse ()
		{
			return responseObject as QuestStartResponse;
		}
		protected override BaseResponse ToResponse()
		{	
			return response.ToObject<QuestStartResponse>();
		}
	}
}
