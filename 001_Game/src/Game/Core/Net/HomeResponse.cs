/*
 * Describes the home screen reply: string-keyed item definitions, the player's login bonus
 * records, master login bonus definitions, status strings for several home features, and badge
 * counts. Every scalar is held as a string, so callers convert numbers and flags themselves.
 */
using System;
using System.Collections.Generic;
namespace Game.Core.Net
{

	[System.Serializable]
	public class HomeResponse : BaseResponse
	{
		public Dictionary<string,ItemResponseData>	items;
		public LoginBonuses login_bonuses;
		/// <summary>
		/// Initialized to "1", unlike the other status strings, which stay null until set.
		/// </summary>
		public string	arena_open_status = "1";
		public string	treasure_chick_on;
		public string	light_bulb_on;
		public string 	movie_playable_on;
		public LoginBonusMasters master_login_bonuses;
		public BadgesData badges;
		/// <summary>
		/// Player-side login bonus records, grouped into five arrays by bonus type; each entry
		/// carries its own present list in datas.
		/// </summary>
		[System.Serializable]
		public class LoginBonuses
		{
			public LoginBonusData[]     normal;
			public LoginBonusData[]     events;
			public LoginBonusData[]     firsts;
			public LoginBonusData[]     vips;
			public LoginBonusData[]     days;
		}
		[System.Serializable]
		public class LoginBonusData
		{
			public string   name;
			public string   content;
			public string   image_path;
			public string   start_date;
			public string   end_date;
			public string   flg_taked;
			public string   value;
			public string   expiry;
			public LoginBonusPresentData[]    datas;
		}

		/// <summary>
		/// Master definitions come in three shapes: a single object for normal, arrays for event
		/// and first, and string-keyed dictionaries for vip and days.
		/// </summary>
		[System.Serializable]
		public class LoginBonusMasters
		{
			public LoginBonusMasterData normal;
			/// <summary>
			/// The @ prefix lets the C# keyword event serve as the field name.
			/// </summary>
			public LoginBonusMasterData[] @event;
			public FirstLoginBonusMasterData[] first;
			public Dictionary<string,LoginBonusMasterData> vip;
			public Dictionary<string,LoginBonusMasterData> days;
		}
		[System.Serializable]
		public class LoginBonusMasterData
		{
			public string id;
			public string   name;
			public string   content;
			public string   image_path;
			public string   start_date;
			public string   end_date;
			/// <summary>
			/// Each present is reached through two levels of string keys, unlike
			/// FirstLoginBonusMasterData, whose datas has only one level.
			/// </summary>
			public Dictionary<string,Dictionary<string,LoginBonusPresentData>>    datas;
		}
		[System.Serializable]
		public class FirstLoginBonusMasterData
		{
			public string id;
			public string   name;
			public string   content;
			public string   image_path;
			public string   start_date;
			public string   end_date;
			public Dictionary<string,LoginBonusPresentData>    datas;
		}
		[System.Serializable]
		public class LoginBonusPresentData
		{
			public string data_kind;
			public string data_id;
			public string data_num;
			public string image_path;
		}
		[System.Serializable]
		public class BadgesData
		{
			public string present;
			public string friend;
			public string mission;
			public string not_received_mission;
			public string not_received_present;
			public string new_mission;
			public string collection;
		}
	}
}
