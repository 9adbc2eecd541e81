/*
 * News reply holding an array of entries; each NewsResponseData keeps ids, titles, asset paths,
 * flags, sort order and start and end dates as strings.
 */
using System;
using Game.Core.Net;

namespace Game.Core.Net
{
	[System.Serializable]
	public class NewsResponse : BaseResponse
	{
		public NewsResponseData[] news;
	}
	
	[System.Serializable]
	public class NewsResponseData
	{
		public string	id;
		public string	category_id;
		public string	title;
		public string	content_path;
		public string	banner_path;
		public string	flg_pickup;
		public string	pickup_banner_path;
		public string	sort;
		public string	start_on;
		public string	end_on;
		public string	flg_show_home;
		public string	created_on;
	}
}
