/*
 * Requests all teams with no form fields and parses a UnitListResponse; GetResponse returns null
 * if the stored object is another type.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class UnitListConnection : BaseTokenConnection
	{
		public UnitListConnection()
		{
			this.url = ServerSettings.API_SERVER + "/v1/unit/list";
		}

		public UnitListResponse GetResponse()
		{
			return this.responseObject as UnitListResponse;
		}

		protected override BaseResponse ToResponse()
		{
			return JsonUtil.ToObject<UnitListResponse>(this.response);
		}
	}
}
