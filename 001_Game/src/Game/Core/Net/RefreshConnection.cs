/*
 * Requests new credentials with the stored uuid and refresh token. BaseSynchronizedConnection
 * starts it after a 401, saves the returned member data, and then resends the waiting call with
 * the new token.
 */
namespace Game.Core.Net
{
	/// <summary>
	/// トークン再取得用通信.
	/// </summary>
	public class RefreshConnection : BaseSynchronizedConnection {

		/// <summary>
		/// 初期化.
		/// </summary>
		public RefreshConnection()
		{
			this.url = ServerSettings.API_SERVER + "/v1/refresh";

			this.form.AddField("uuid", SaveData.GetInstance().uuid);
			this.form.AddField("refresh_token", SaveData.GetInstance().refreshToken);
		}

		/// <summary>
		/// レスポンス取得.
		/// </summary>
		/// <returns>レスポンス.</returns>
		public virtual BaseResponse GetResponse()
		{
			return this.responseObject;
		}

		/// <summary>
		/// レスポンス変換.
		/// </summary>
		/// <returns>レスポンス.</returns>
		protected override BaseResponse ToResponse ()
		{
			return Base.Util.JsonUtil.ToObject<BaseResponse>(this.response);
		}
	}

}
