/*
 * Posts the chosen item_id to /v1/arena/recover_stamina and parses the reply into an
 * ArenaRecoverStaminaResponse. The reply lists each used item with its remaining and used counts,
 * plus an arena_open_status that stays "1" when the server omits it.
 */
using System;
using Base.Util;
using Ionic.Zlib;

namespace Game.Core.Net
{
	/* ====================
	* param : item_id
	* 
	* response_data(json) : ArenaRecoverStaminaResponse
	*/
	public class ArenaRecoverStaminaConnection : BaseTokenConnection
	{
		public ArenaRecoverStaminaConnection(string item_id) : base()
		{
			url = ServerSettings.API_SERVER + "/v1/arena/recover_stamina";
			form.AddField("item_id", item_id);
		}

		public ArenaRecoverStaminaResponse GetResponse() { return this.responseObject as ArenaRecoverStaminaResponse; }

		protected override BaseResponse ToResponse()
		{
			return (ArenaRecoverStaminaResponse)JsonUtil.ToObject<ArenaRecoverStaminaResponse>(this.response);
		}
	}

	[Serializable]
	public class ArenaRecoverStaminaResponse : BaseResponse
	{
		[Serializable]
		public class UsedMemberItems
		{
			public string item_id;
			public string item_rest_num;
			public string item_used_num;
		}

		public UsedMemberItems[]      used_member_items;
		public string arena_open_status = "1";
	}
}
