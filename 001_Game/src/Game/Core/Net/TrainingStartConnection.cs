/*
 * Starts training for a character on a course id and parses the reply as CharacterRankUpResponse.
 * ToResponse and GetResponse name the same type, so changing one without the other makes
 * GetResponse return null.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class TrainingStartConnection : BaseTokenConnection
	{
		public TrainingStartConnection(string character_id, string training_course_id)
		{
			this.url = ServerSettings.API_SERVER + "/v1/training/start";
			this.form.AddField("character_id", character_id);
			this.form.AddField("training_course_id", training_course_id);
		}

		public CharacterRankUpResponse GetResponse()
		{
			return this.responseObject as CharacterRankUpResponse;
		}

		protected override BaseResponse ToResponse()
		{
			return JsonUtil.ToObject<CharacterRankUpResponse>(this.response);
		}
	}
}
