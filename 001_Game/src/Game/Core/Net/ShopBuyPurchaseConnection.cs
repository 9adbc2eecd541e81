/*
 * Sends a shop_id with a purchase receipt and reads the reply as the same ShopBuyResponse that
 * ShopBuyConnection uses.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class ShopBuyPurchaseConnection : BaseTokenConnection
	{
		/// <summary>
		/// The two receipt error texts work only as exact string matches.
		/// </summary>
		public static readonly string ERROR_INVALID_RECEIPT = "invalid receipt";
		public static readonly string ERROR_ALREADY_USED_RECEIPT = "already used receipt";

		public ShopBuyPurchaseConnection(string shop_id, string receipt)
		{
			this.url = ServerSettings.API_SERVER + "/v1/shop/buy_purchase";
			this.form.AddField("shop_id", shop_id);
			this.form.AddField("receipt", receipt);
		}

		public ShopBuyResponse GetResponse()
		{
			return this.responseObject as ShopBuyResponse;
		}

		protected override BaseResponse ToResponse()
		{
			return JsonUtil.ToObject<ShopBuyResponse>(this.response);
		}
	}
}
