/*
 * Requests the shop list with no extra form fields and parses it into ShopListResponse;
 * GetResponse returns null if the stored object is another type.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class ShopListConnection : BaseTokenConnection
	{
		public ShopListConnection()
		{
			this.url = ServerSettings.API_SERVER + "/v1/shop/list";
		}

		public ShopListResponse GetResponse()
		{
			return this.responseObject as ShopListResponse;
		}

		protected override BaseResponse ToResponse()
		{
			return JsonUtil.ToObject<ShopListResponse>(this.response);
		}
	}
}
