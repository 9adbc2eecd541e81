/*
 * Posts one KPI record (category, subcategory and number) with the stored uuid and token. It
 * derives from BaseConnection directly, so it gets decryption and parsing but none of the loading
 * screen, credential saving, token refresh or exception reporting of BaseSynchronizedConnection.
 */
namespace Game.Core.Net
{
	using UnityEngine;

	/// <summary>
	/// KPI送信用通信.
	/// </summary>
	public class KpiConnection : BaseConnection {

		/// <summary>
		/// 初期化.
		/// </summary>
		public KpiConnection(string category, string subcategory, int number)
		{
			this.url = ServerSettings.API_SERVER + "/v1/kpi";

			this.form.AddField("uuid", SaveData.GetInstance().uuid);
			this.form.AddField("token", SaveData.GetInstance().token);

			this.form.AddField("category", category);
			this.form.AddField("subcategory", subcategory);
			this.form.AddField("number", number);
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
