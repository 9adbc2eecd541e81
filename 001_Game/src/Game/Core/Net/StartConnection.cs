/*
 * Calls the start endpoint with the stored uuid and token and parses the reply as a StartResponse,
 * which GetResponse returns by cast.
 */
namespace Game.Core.Net
{

	/// <summary>
	/// サーバースタート.
	/// </summary>
	public class StartConnection : BaseTokenConnection
	{

		/// <summary>
		/// 初期化.
		/// </summary>
		public StartConnection()
		{
			this.url = ServerSettings.API_SERVER + "/v1/start";
		}


		/// <summary>
		/// レスポンス取得.
		/// </summary>
		/// <returns>レスポンス.</returns>
		public StartResponse GetResponse()
		{
			return this.responseObject as StartResponse;
		}


		protected override BaseResponse ToResponse ()
		{
			return Base.Util.JsonUtil.ToObject<StartResponse>(this.response);
		}
	}
}
