/*
 * Reply shapes for the present connections. The current, stamina and history listings share
 * PresentResponseData entries and a total count string, while the claim reply carries counts,
 * characters and member items. For items, the current listing and the claim reply use
 * ItemResponseData, while the stamina and history listings use PresentItemData.
 */
using System;
using Game.Core.Net;
using System.Collections.Generic;

namespace Game.Core.Net
{
	[System.Serializable]
	public class PresentResponseData : BaseResponse
	{
		public string	id;
		public string	title;
		public string	data_kind;
		public string	data_id;
		public string	data_num;
		public string	until;
		public string	taked_on;
		public string	soul;
	}

	[System.Serializable]
	public class PresentCharacterData
	{
		public string 	name;
		public string 	content;
		public string 	reality;
		public string 	weight_class;
		public string 	element;
		public string 	image_path;
	}
	
	/**
	*	PresentResponse Response
	*/
	[System.Serializable]
	public class PresentResponse : BaseResponse
	{
		public Dictionary<string, ItemResponseData> items;
		public Dictionary<string, PresentCharacterData> characters;
		public string	present_total;
		public PresentResponseData[] presents;
		/// <summary>
		/// Present in the current and stamina listings but absent from history.
		/// </summary>
		public string	present_other_total;
	}
	
	/**
	* 	Item Response
	*/
	[System.Serializable]
	public class PresentItemData
	{
		public string	content;
		public string	name;
		public string 	item_id;
		public string 	item_num;
		public string 	item_kind_id;
	}
	
	/**
	*	PresentStaminaResponse
	*/
	[System.Serializable]
	public class PresentStaminaResponse : BaseResponse
	{
		public Dictionary<string, PresentItemData> items;
		public string	present_total;
		public PresentResponseData[] presents;
		public string	present_other_total;
	}
	
	
	/**
	* PresentHistoryResponse Response
	*/
	[System.Serializable]
	public class PresentHistoryResponse : BaseResponse
	{
		public Dictionary<string, PresentItemData> items;
		public Dictionary<string, PresentCharacterData> characters;
		public string	present_total;
		public PresentResponseData[] presents;
	}
	
	
	[System.Serializable]
	public class PresentGetResponse : BaseResponse
	{
		public string 	soul_convert;
		public string	taked_num;
		public string	failed_num;
		/// <summary>
		/// Like MissionGetResponse, this is a claim result; its characters and member_items arrays
		/// are what PresentGetConnection hands to the player data.
		/// </summary>
		public string	failed_present_num;
		public CharacterResponseData[] characters;
		public Dictionary<string, ItemResponseData> items;
		public MemberItemResponseData[] member_items;
	}

}
