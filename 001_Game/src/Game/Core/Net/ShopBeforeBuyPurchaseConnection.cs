/*
 * Sends a shop_id to the before-buy-purchase endpoint and parses the reply only as BaseResponse,
 * so no shop data is read from it.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class ShopBeforeBuyPurchaseConnection : BaseTokenConnection
	{
		public ShopBeforeBuyPurchaseConnection(string shop_id)
		{
			this.url = ServerSettings.API_SERVER + "/v1/shop/before_buy_purchase";
			this.form.AddField("shop_id", shop_id);
		}

		public BaseResponse GetResponse()
		{
			return this.responseObject;
		}

		protected override BaseResponse ToResponse()
		{
			return JsonUtil.ToObject<BaseResponse>(this.response);
		}
	}
}
