/*
 * Four connections for the present box. Three are listing requests (current, history and stamina)
 * that post a page number defaulting to 1. The fourth is a claim request that posts present ids
 * together with a stamina flag. Each class pairs ToResponse, which parses into its own response
 * type, with GetResponse, which casts the stored object back with as. Only the claim request
 * overrides OnResponse, to copy returned characters and member items into player data after a
 * reply with no error.
 */
using UnityEngine;
using Base;
using Base.Net;
using Base.Util;

namespace Game.Core.Net
{
	public class PresentConnection : BaseTokenConnection
	{
		public PresentConnection (int page = 1) 
		{
			url = ServerSettings.API_SERVER + "/v1/present/";
			form.AddField("page", page);
		}
		
		public PresentResponse GetResponse ()
		{
			return responseObject as PresentResponse;
		}
		
		protected override BaseResponse ToResponse()
		{
			return response.ToObject<PresentResponse>();
		}
	}
	
	public class PresentHistoryConnection : BaseTokenConnection
	{
		public PresentHistoryConnection (int page = 1)  
		{
			url = ServerSettings.API_SERVER + "/v1/present/history";
			form.AddField("page", page);
		}
		
		public PresentHistoryResponse GetResponse ()
		{
			return responseObject as PresentHistoryResponse;
		}
		
		protected override BaseResponse ToResponse()
		{
			return response.ToObject<PresentHistoryResponse>();
		}
	}
	
	public class PresentStaminaConnection : BaseTokenConnection
	{
		public PresentStaminaConnection (int page = 1)  
		{
			url = ServerSettings.API_SERVER + "/v1/present/stamina";
			form.AddField("page", page);
		}
		
		public PresentStaminaResponse GetResponse ()
		{
			return responseObject as PresentStaminaResponse;
		}
		
		protected override BaseResponse ToResponse()
		{
			return response.ToObject<PresentStaminaResponse>();
		}
	}


	public class PresentGetConnection : BaseTokenConnection
	{
		public PresentGetConnection (int[] ids, int flg_stamina) 
		{
			url = ServerSettings.API_SERVER + "/v1/present/get";


			// Ids {3, 8} become id[0]=3 and id[1]=8, and flg_stamina is then added as an integer;
			// an empty array sends only the flag.
			int index = 0;
			foreach (int id in ids) {
				form.AddField("id["+index+"]", id);
				index++;
			}
			form.AddField("flg_stamina", flg_stamina);
		}

		public override void OnResponse ()
		{
			// Base handling runs before error is read, and characters or member items are pushed
			// only when they are not null.
			base.OnResponse ();
			if(string.IsNullOrEmpty(error)) {
				PresentGetResponse res = GetResponse();
				if(res.characters != null) {
					UserData.GetPlayerData().SetCharacterResponse(res.characters);
				}
				if(res.member_items != null) {
					UserData.GetPlayerData().SetMemberItemResponse(res.member_items);
				}
			}
		}
		
		public PresentGetResponse GetResponse ()
		{
			return responseObject as PresentGetResponse;
		}
		
		protected override BaseResponse ToResponse()
		{
			return response.ToObject<PresentGetResponse>();
		}
	}
}
