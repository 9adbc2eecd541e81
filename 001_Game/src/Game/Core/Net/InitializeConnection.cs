/*
 * Registers the device with the initialize endpoint. It sends OS kind, OS string, model and device
 * id instead of stored credentials and parses the reply as a plain BaseResponse.
 */
namespace Game.Core.Net
{
	using UnityEngine;


	/// <summary>
	/// 初期化通信.
	/// </summary>
	public class InitializeConnection : BaseSynchronizedConnection
	{
		
		/// <summary>
		/// 初期化.
		/// </summary>
		public InitializeConnection()
		{
			this.url = ServerSettings.API_SERVER + "/v1/initialize";

			this.form.AddField("os_kind", "2");
			this.form.AddField("os", SystemInfo.operatingSystem);
			this.form.AddField("model", SystemInfo.deviceModel);
			// Any member data in the reply is saved through the SaveMember step of
			// BaseSynchronizedConnection.
			this.form.AddField("device_id", SystemInfo.deviceUniqueIdentifier);
		}


		/// <summary>
		/// レスポンス取得.
		/// </summary>
		/// <returns>レスポンス.</returns>
		public virtual BaseResponse GetResponse()
		{
			return this.responseObject;
		}


		protected override BaseResponse ToResponse ()
		{
			return Base.Util.JsonUtil.ToObject<BaseResponse>(this.response);
		}
	}
}
