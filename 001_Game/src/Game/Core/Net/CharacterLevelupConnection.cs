/*
 * Sends a character_id to the character level-up endpoint and parses the reply as a
 * CharacterRankUpResponse with the before/after values and changed items.
 */
namespace Game.Core.Net
{
	/// <summary>
	/// キャラレベルアップ.
	/// </summary>
	public class CharacterLevelupConnection : BaseTokenConnection
	{
		public CharacterLevelupConnection (string character_id)
		{
			this.url = ServerSettings.API_SERVER + "/v1/character/levelup";

			this.form.AddField("character_id", character_id);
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
