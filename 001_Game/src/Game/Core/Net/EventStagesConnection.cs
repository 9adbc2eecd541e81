/*
 * Lists the stages of one event area, sending the area id as the only form field and parsing the
 * reply into an EventStagesResponse.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class EventStagesConnection : BaseTokenConnection
	{
		public EventStagesConnection(int areaId)
		{
			this.url = ServerSettings.API_SERVER + "/v1/event/stages";
			this.form.AddField("area_id", areaId);
		}

		public EventStagesResponse GetResponse()
		{
			return base.responseObject as EventStagesResponse;
		}

		protected override BaseResponse ToResponse()
		{
			BaseResponse result = JsonUtil.ToObject<EventStagesResponse>(this.response);
			return result;
		}
	}
}
