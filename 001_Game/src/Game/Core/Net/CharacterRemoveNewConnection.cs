/*
 * Sends a character_id to the remove_new endpoint, which clears that character's new flag, and
 * parses the updated character as a CharacterResponse.
 */
namespace Game.Core.Net
{
	/// <summary>
	/// キャラNEWフラグを解除.
	/// </summary>
	public class CharacterRemoveNewConnection : BaseTokenConnection
	{

		public CharacterRemoveNewConnection (string character_id)
		{
			this.url = ServerSettings.API_SERVER + "/v1/character/remove_new";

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
