/*
 * Sends a character_id to the character appearance endpoint with the stored uuid and token, and
 * parses the reply as a CharacterResponse that GetResponse returns by cast.
 */
namespace Game.Core.Net
{
	/// <summary>
	/// キャラ選択.
	/// </summary>
	public class CharacterAppearanceConnection : BaseTokenConnection
	{

		public CharacterAppearanceConnection (string character_id)
		{
			this.url = ServerSettings.API_SERVER + "/v1/character/appearance";

			this.form.AddField ("character_id", character_id);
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
