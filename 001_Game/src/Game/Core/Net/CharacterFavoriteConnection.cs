/*
 * Sends a character_id to the character favorite endpoint with the stored credentials and parses
 * the reply as a CharacterResponse holding one character.
 */
namespace Game.Core.Net
{
	/// <summary>
	/// キャラのお気に入り.
	/// </summary>
	public class CharacterFavoriteConnection : BaseTokenConnection
	{

		public CharacterFavoriteConnection (string character_id)
		{
			this.url = ServerSettings.API_SERVER + "/v1/character/favorite";

			this.form.AddField("character_id", character_id);
		}



		public CharacterResponse GetResponse()
		{
			return this.responseObject as CharacterResponse;
		}


		protected override BaseResponse ToResponse ()
		{
			return Base.Util.JsonUtil.ToObject<CharacterResponse>(this.response);
		}
	}
}
