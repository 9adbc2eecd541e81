/*
 * Sends a character_id to the character evolution endpoint and parses the reply as a
 * CharacterRankUpResponse, which carries the rank change and the changed items and characters.
 */
namespace Game.Core.Net
{
	/// <summary>
	/// キャラ進化.
	/// </summary>
	public class CharacterEvolutionConnection : BaseTokenConnection
	{

		public CharacterEvolutionConnection (string character_id)
		{
			this.url = ServerSettings.API_SERVER + "/v1/character/evolution";

			this.form.AddField ("character_id", character_id);
		}



		public CharacterRankUpResponse GetResponse()
		{
			return this.responseObject as CharacterRankUpResponse;
		}


		protected override BaseResponse ToResponse ()
		{
			return Base.Util.JsonUtil.ToObject<CharacterRankUpResponse>(this.response);
		}
	}
}
