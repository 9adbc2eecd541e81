/*
 * Requests one event stage by area id and stage id, both sent as integer form fields, and parses
 * the reply into an EventStageResponse that GetResponse reads back.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class EventStageConnection : BaseTokenConnection
	{
		public EventStageConnection(int areaId, int stageId)
		{
			this.url = ServerSettings.API_SERVER + "/v1/event/stage";
			this.form.AddField("area_id", areaId);
			this.form.AddField("stage_id", stageId);
		}

		public EventStageResponse GetResponse()
		{
			return base.responseObject as EventStageResponse;
		}

		protected override BaseResponse ToResponse()
		{
			BaseResponse result = JsonUtil.ToObject<EventStageResponse>(this.response);
			return result;
		}
	}
}
