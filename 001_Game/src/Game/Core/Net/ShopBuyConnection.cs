/*
 * Buys a shop entry by shop_id and parses the reply into ShopBuyResponse. GetResponse casts with
 * as, so it returns null if the stored object has any other type.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class ShopBuyConnection : BaseTokenConnection
	{
		/// <summary>
		/// These are public error texts for callers to compare against. They are plain literals, so
		/// they have to match the server's wording exactly, and ERROR_SHORTAGE_DIAMOND has the same
		/// text as the constant of that name in TrainingForceendConnection.
		/// </summary>
		public static readonly string ERROR_NOT_SET_BIRTHDAY = "not set birthday";
		public static readonly string ERROR_NOT_FOUND_SHOP_DATA = "not found shop data";
		public static readonly string ERROR_EXPIRED_SHOP_DATA = "expired shop data";
		public static readonly string ERROR_PURCHASE_ITEM = "purchase item";
		public static readonly string ERROR_LIMITED_BUY_COUNT = "limited buy count";
		public static readonly string ERROR_LIMITED_UNIT_COUNT = "limited unit count";
		public static readonly string ERROR_ALREADY_HAVE_MAX_ITEM = "already have max item";
		public static readonly string ERROR_ALREADY_HAVE_A_CHARACTER = "already have a character";
		public static readonly string ERROR_SHORTAGE_DIAMOND = "shortage diamond";
		public static readonly string ERROR_SHORTAGE_COIN = "shortage coin";
		public static readonly string ERROR_SHORTAGE_ITEM = "shortage item";
		public static readonly string ERROR_ALREADY_MAX_STAMINA = "already max stamina";
		public static readonly string ERROR_EXCEED_LIMIT_CHARGE = "exceed limit charge";

		public ShopBuyConnection(string shop_id)
		{
			this.url = ServerSettings.API_SERVER + "/v1/shop/buy";
			this.form.AddField("shop_id", shop_id);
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
