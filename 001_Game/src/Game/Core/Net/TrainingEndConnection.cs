/*
 * Ends training for one character_id and parses a TrainingEndResponse; TrainingForceendConnection
 * reads the same type, so changing its fields affects both.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class TrainingEndConnection : BaseTokenConnection
	{
		public TrainingEndConnection(string character_id)
		{
			this.url = ServerSettings.API_SERVER + "/v1/training/end";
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
