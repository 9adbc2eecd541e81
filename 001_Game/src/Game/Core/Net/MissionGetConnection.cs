/*
 * Claims missions by id; after a reply with no error, it copies any returned characters and member
 * items into the player data.
 */
using UnityEngine;
using Base;
using Base.Net;
using Base.Util;

namespace Game.Core.Net
{
	public class MissionGetConnection : BaseTokenConnection
	{
		public MissionGetConnection (int[] ids, string kind) 
		{
			url = ServerSettings.API_SERVER + "/v1/mission/get";

			// Each id gets an explicit index: ids {5, 9} become mission_id[0]=5 and
			// mission_id[1]=9, and an empty array sends only kind.
			int index = 0;
			foreach (int id in ids) {
				form.AddField("mission_id["+index+"]", id);
				index++;
			}
			form.AddField("kind", kind);
		}
		
		public MissionGetResponse GetResponse ()
		{
			return responseObject as MissionGetResponse;
		}

		public override void OnResponse ()
		{
			// Base handling runs first, so the error check and GetResponse below see the state it
			// leaves.
			base.OnResponse ();
			if(string.IsNullOrEmpty(error)) {
				MissionGetResponse res = GetResponse();
				// Each part is pushed only when present, so a reply without characters or items
				// leaves that player data as it is.
				if(res.characters != null) {
					UserData.GetPlayerData().SetCharacterResponse(res.characters);
				}
				if(res.member_items != null) {
					UserData.GetPlayerData().SetMemberItemResponse(res.member_items);
				}
			}
		}
		
		protected override BaseResponse ToResponse()
		{
			return response.ToObject<MissionGetResponse>();
		}
	}
}
