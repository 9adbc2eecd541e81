namespace Game.Core.Net
{
	/// <summary>
	/// 通信基盤.
	/// </summary>
	public class BaseConnection : Base.Net.HttpConnection
	{
		/// <summary>
		/// レスポンスオブジェクト.
		/// </summary>
		protected BaseResponse  responseObject;

		/// <summary> ClientKey </summary>
		private const string KEY = "CLIENT_KEY_PLACEHOLDER";
		/// <summary> ClientIV </summary>
		private const string IV = "CLIENT_IV_PLACEHOLDER";

		/// <summary> 暗号化 </summary>
		protected bool crypted = true;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public BaseConnection()
		{
			// crypted is true when this runs, so no_crypt is only sent if a subclass sets the
			// field before its own constructor body runs.
			if (!this.crypted) {
				this.form.AddField ("no_crypt", 1);
			}
		}
		
		/// <summary>
		/// 通信レスポンス.
		/// </summary>
		public override void OnResponse()
		{
			base.OnResponse();
			if (string.IsNullOrEmpty(this.error)) {
				if (this.crypted) {
					// 複合する.
					this.response = Decrypt (this.response);
				}
				this.responseObject = this.ToResponse();
				// Only when transport succeeded, so a server message is then treated as the error
				// and an empty message means success.
				if(string.IsNullOrEmpty(this.error))
				{
					this.error = this.responseObject.message;
				}

				// サーバー現在時刻保存
				ServerDateTime.SetNow(responseObject.now);

				// Only the Android version is passed on; version_ios is ignored in this client.
				var version = this.responseObject.version_android;
				BaseSystem.SetVersion (version, this.responseObject.version_data);
			}
		}

		/// <summary>
		/// レスポンス変換.
		/// </summary>
		/// <returns>JSONをレスポンスデータに変換した値.</returns>
		protected virtual BaseResponse ToResponse()
		{
			return null;
		}

		/// <summary> ResponseData複合化 </summary>
		private static string Decrypt(string src)
		{
			return CryptUtil.Decrypt256FromBase64ToString (src, KEY, IV);
		}
	}
}
