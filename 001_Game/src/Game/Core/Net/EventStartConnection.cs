/*
 * Starts an event stage run by sending stage_id and no, and parses the reply with the quest start
 * response type rather than an event-specific one.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class EventStartConnection : BaseTokenConnection
	{
		public EventStartConnection(int stage_id, int no, int boost_item_id_4_coin = 0, int boost_item_id_4_exp = 0, int boost_item_id_4_item = 0)
		{
			this.url = ServerSettings.API_SERVER + "/v1/event/start";
			this.form.AddField("stage_id", stage_id);
			this.form.AddField("no", no);
			// Each boost id defaults to 0 and is sent only when positive, so (12, 1, 0, 5) posts
			// stage_id, no and boost_item_id_4_exp only.
			if (boost_item_id_4_coin > 0)
			{
				this.form.AddField("boost_item_id_4_coin", boost_item_id_4_coin);
			}
			if (boost_item_id_4_exp > 0)
			{
				this.form.AddField("boost_item_id_4_exp", boost_item_id_4_exp);
			}
			if (boost_item_id_4_item > 0)
			{
				this.form.AddField("boost_item_id_4_item", boost_item_id_4_item);
			}
		}

		public QuestStartResponse GetResponse()
		{
			return base.responseObject as QuestStartResponse;
		}

		protected override BaseResponse ToResponse()
		{
			BaseResponse result = JsonUtil.ToObject<QuestStartResponse>(this.response);
			return result;
		}
	}
}
