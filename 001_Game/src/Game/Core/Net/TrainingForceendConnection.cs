/*
 * Sends character_id to the force-end endpoint and reads the same TrainingEndResponse as a normal
 * end; ERROR_SHORTAGE_DIAMOND is the exact text expected for that failure.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class TrainingForceendConnection : BaseTokenConnection
	{
		public static readonly string ERROR_SHORTAGE_DIAMOND = "shortage diamond";

		public TrainingForceendConnection(string character_id)
		{
			this.url = ServerSettings.API_SERVER + "/v1/training/forceend";
			this.form.AddField("character_id", character_id);
		}

		public TrainingEndResponse GetResponse()
		{
			return this.responseObject as TrainingEndResponse;
		}

		protected override BaseResponse ToResponse()
		{
			return JsonUtil.ToObject<TrainingEndResponse>(this.response);
		}
	}
}
