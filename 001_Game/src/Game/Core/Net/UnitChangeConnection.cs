/*
 * Saves a team by number, sending three character ids, a leader id and an item id to the unit
 * change endpoint, and parses a UnitChangeResponse.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class UnitChangeConnection : BaseTokenConnection
	{
		public UnitChangeConnection(int no, string character_id1, string character_id2, string character_id3, string leader_character_id, string item_id)
		{
			this.url = ServerSettings.API_SERVER + "/v1/unit/change";
			// The team number is always sent, as an int field.
			this.form.AddField("no", no);
			// Each id is added only when it is neither null nor empty, so an unused slot is left
			// out of the form instead of being sent as an empty value; for example, passing "" for
			// item_id posts no item_id field at all.
			if (!string.IsNullOrEmpty(character_id1))
			{
				this.form.AddField("character_id1", character_id1);
			}
			if (!string.IsNullOrEmpty(character_id2))
			{
				this.form.AddField("character_id2", character_id2);
			}
			if (!string.IsNullOrEmpty(character_id3))
			{
				this.form.AddField("character_id3", character_id3);
			}
			if (!string.IsNullOrEmpty(leader_character_id))
			{
				this.form.AddField("leader_character_id", leader_character_id);
			}
			if (!string.IsNullOrEmpty(item_id))
			{
				this.form.AddField("item_id", item_id);
			}
		}

		public UnitChangeResponse GetResponse()
		{
			return this.responseObject as UnitChangeResponse;
		}

		protected override BaseResponse ToResponse()
		{
			return JsonUtil.ToObject<UnitChangeResponse>(this.response);
		}
	}
}
