/*
 * Fetches news; ToResponse parses the reply into NewsResponse, and GetResponse casts it back with
 * as, returning null on a type mismatch.
 */
using UnityEngine;
using Base;
using Base.Net;
using Base.Util;

namespace Game.Core.Net
{
	public class NewsConnection : BaseTokenConnection
	{
		public NewsConnection () 
		{
			url = ServerSettings.API_SERVER + "/v1/news/";
		}
		
		public NewsResponse GetResponse ()
		{
			return responseObject as NewsResponse;
		}
		
		protected override BaseResponse ToResponse()
		{
			return response.ToObject<NewsResponse>();
		}
	}
}
