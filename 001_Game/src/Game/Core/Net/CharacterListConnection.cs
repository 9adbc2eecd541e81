/*
 * Requests the owned character list with the stored uuid and token and parses it as a
 * CharacterListResponse.
 */
namespace Game.Core.Net
{

	/// <summary>
	/// キャラ一覧.
	/// </summary>
	public class CharacterListConnection : BaseTokenConnection
	{

		public CharacterListConnection ()
		{
			this.url = ServerSettings.API_SERVER + "/v1/character/list";
		}


		public CharacterListResponse GetResponse()
		{
			return this.responseObject as CharacterListResponse;
		}


		protected override BaseResponse ToResponse ()
		{
			return Base.Util.JsonUtil.ToObject<CharacterListResponse>(this.response);
		}
	}

}
