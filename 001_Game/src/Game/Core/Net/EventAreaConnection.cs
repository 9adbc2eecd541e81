/*
 * Requests the event area listing with no form fields and parses the JSON reply into an
 * EventAreaResponse.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class EventAreaConnection : BaseTokenConnection
	{
		public EventAreaConnection()
		{
			this.url = ServerSettings.API_SERVER + "/v1/event/area";
		}

		public EventAreaResponse GetResponse()
		{
			// The as cast yields null if the stored response object is not an EventAreaResponse.
			return base.responseObject as EventAreaResponse;
		}

		protected override BaseResponse ToResponse()
		{
			BaseResponse result = JsonUtil.ToObject<EventAreaResponse>(this.response);
			return result;
		}
	}
}
