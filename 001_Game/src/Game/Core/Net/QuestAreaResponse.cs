/*
 * Quest area reply holding both a string-keyed table of areas and a single area, plus the stage
 * list, an area clear gift and an item table.
 */
using System;
using Game.Core.Net;

namespace Game.Core.Net
{
	[System.Serializable]
	public class QuestAreaClearGiftResponseData
	{
		public string	area_id;
		public string	flg_popup;
		public string	kind;	
		public string	id;
		public string	num;
	}

	[System.Serializable]
	public class QuestAreaResponse : BaseResponse
	{
		/// <summary>
		/// Dictionary is written with its full namespace because this file imports only System and
		/// Game.Core.Net.
		/// </summary>
		public System.Collections.Generic.Dictionary<string,QuestAreaResponseData> areas;
		public QuestAreaResponseData	area;
		public QuestStagesResponseData[] stages;
		public QuestAreaClearGiftResponseData area_clear_gift;
		public System.Collections.Generic.Dictionary<string,ItemResponseData> items;
	}
	
	[System.Serializable]
	public class QuestAreaResponseData
	{
		public string	name;
		public string	difficulty;
		public string	num;
		public string	sort;
		public string	color;
		public string	can_play;

		/// <summary>
		/// Clear gift details for the area, stored as strings like every other field here.
		/// </summary>
		public string	clear_gift_id;
		public string	clear_gift_kind;
		public string	clear_gift_num;
		public string	clear_gift_title;
		public string	flg_clear_popup;
	}
}
