/*
 * Sends a collection_id to the collectionRead endpoint and parses the reply as a
 * CollectionReadResponse, which adds no fields to BaseResponse.
 */
namespace Game.Core.Net
{
	/// <summary>
	/// 図鑑詳細.
	/// </summary>
	public class CollectionReadConnection : BaseTokenConnection
	{
		public CollectionReadConnection(string collectionID)
		{
			this.url = ServerSettings.API_SERVER + "/v1/member/collectionRead";

			this.form.AddField("collection_id", collectionID);
		}

		public CollectionReadResponse GetResponse()
		{
			return this.responseObject as CollectionReadResponse;
		}


		protected override BaseResponse ToResponse ()
		{
			return Base.Util.JsonUtil.ToObject<CollectionReadResponse>(this.response);
		}
	}
}
