namespace Game.Core.Net
{

	/// <summary>
	/// トークン送るコネクション.
	/// </summary>
	public class BaseTokenConnection : BaseSynchronizedConnection
	{
		/// <summary>
		/// 初期化.
		/// </summary>
		public BaseTokenConnection()
		{
			// Reads uuid and token once at construction; a refresh has to overwrite the token
			// field before sending again.
			this.form.AddField("uuid", SaveData.GetInstance().uuid);
			this.form.AddField("token", SaveData.GetInstance().token);
		}

		/// <summary>
		/// レスポンス変換.
		/// </summary>
		/// <returns>JSONをレスポンスデータに変換した値.</returns>
		protected override BaseResponse ToResponse()
		{
			return null;
		}
	}
}
