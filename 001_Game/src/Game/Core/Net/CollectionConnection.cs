/*
 * Requests the member's collection list with the stored uuid and token and parses it as a
 * CollectionResponse.
 */
namespace Game.Core.Net
{
	/// <summary>
	/// 図鑑.
	/// </summary>
	public class CollectionConnection : BaseTokenConnection
	{
		public CollectionConnection()
		{
			this.url = ServerSettings.API_SERVER + "/v1/member/collections";
		}

		public CollectionResponse GetResponse()
		{
			return this.responseObject as CollectionResponse;
		}


		protected override BaseResponse ToResponse ()
		{
			return Base.Util.JsonUtil.ToObject<CollectionResponse>(this.response);
		}
	}
}
