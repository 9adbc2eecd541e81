/*
 * Sends a character_id to the skill level-up endpoint and parses the reply as a
 * CharacterUseItemResponse, which also lists the items consumed.
 */
namespace Game.Core.Net
{
	/// <summary>
	/// キャラスキルレベルアップ.
	/// </summary>
	public class CharacterSkillLevelupConnection : BaseTokenConnection
	{
		public CharacterSkillLevelupConnection (string character_id)
		{
			this.url = ServerSettings.API_SERVER + "/v1/character/skill_levelup";

			this.form.AddField("character_id", character_id);
		}

		public CharacterUseItemResponse GetResponse()
		{
			return this.responseObject as CharacterUseItemResponse;
		}


		protected override BaseResponse ToResponse ()
		{
			return Base.Util.JsonUtil.ToObject<CharacterUseItemResponse>(this.response);
		}
	}
}
