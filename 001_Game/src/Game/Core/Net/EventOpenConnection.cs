/*
 * Posts an area id to the event open endpoint, adding the integer as a form field, and parses the
 * reply into EventOpenResponse.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class EventOpenConnection : BaseTokenConnection
	{
		public EventOpenConnection(int areaId)
		{
			this.url = ServerSettings.API_SERVER + "/v1/event/open";
			this.form.AddField("area_id", areaId);
		}

		public EventOpenResponse GetResponse()
		{
			return base.responseObject as EventOpenResponse;
		}

		protected override BaseResponse ToResponse()
		{
			BaseResponse result = JsonUtil.ToObject<EventOpenResponse>(this.response);
			return result;
		}
	}
}
