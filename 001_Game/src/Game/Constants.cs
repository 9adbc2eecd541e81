/*
 * Shared constants: scene names passed to scene loading, the design resolution and frame rates,
 * the HTTP success code, and the race and campaign colours. PLAYER_COLOR_NAME and PLAYER_COLOR
 * list the same four colours in the same order, one per player slot, the first as hex strings and
 * the second as Color values.
 */
using UnityEngine;

namespace Game
{
	/// <summary>
	/// ゲーム共通定数. A scene name is its scene class's name less "Scene".
	/// </summary>
	public static class Constants
	{
		public const string SCENE_VERSION_CHECK = "VersionCheck";
		public const string SCENE_TITLE = "Title";
		public const string SCENE_TERMS_OF_SERVICE = "TermsOfService";
		public const string SCENE_DATA_TAKEOVER_INPUT = "DataTakeoverInput";
		public const string SCENE_MAINTENANCE = "Maintenance";
		public const string SCENE_LOADING = "Loading";
		public const string SCENE_ANNOUNCEMENT = "Announcement";
		public const string SCENE_COMMON = "Common";
		public const string SCENE_COMMON_MENU = "CommonMenu";
		public const string SCENE_HOME = "Home";
		public const string SCENE_FARM = "Farm";
		public const string SCENE_EVOLUTION = "Evolution";
		public const string SCENE_MENU = "Menu";
		public const string SCENE_ITEM = "Item";
		public const string SCENE_PROFILE = "Profile";
		public const string SCENE_LOGIN_BONUS = "LoginBonus";
		public const string SCENE_INFORMATION = "Information";
		public const string SCENE_INFORMATION_WEB_VIEW = "InformationWebView";
		public const string SCENE_WEB_VIEW = "WebView";
		public const string SCENE_VARIOUS_INFORMATION = "VariousInformation";
		public const string SCENE_PRESENT = "Present";
		public const string SCENE_HOMEWORK = "Homework";
		public const string SCENE_OPTION = "Option";
		public const string SCENE_DATA_TAKEOVER = "DataTakeover";
		public const string SCENE_REPLAY = "Replay";
		public const string SCENE_SHOP = "Shop";
		public const string SCENE_GACHA = "Gacha";
		public const string SCENE_GACHA_MOVIE = "GachaMovie";
		public const string SCENE_GACHA_RESULT = "GachaResult";
		public const string SCENE_GACHA_RESULTPICKUP = "GachaResultPickup";
		public const string SCENE_RACE_MENU = "RaceMenu";
		public const string SCENE_QUEST = "Quest";
		public const string SCENE_EVENT_MENU = "EventMenu";
		public const string SCENE_ARENA = "Arena";
		public const string SCENE_ARENA_RESULT = "ArenaResult";
		public const string SCENE_FRIEND = "Friend";
		public const string SCENE_FRIEND_RACE_MENU = "FriendRaceMenu";
		public const string SCENE_RACE = "Race";
		public const string SCENE_RACE_RESULT = "RaceResult";
		public const string SCENE_RETRY_MENU = "RetryMenu";
		public const string SCENE_DEBUG = "Debug";

		// ゲーム解像度
		public const int SCREEN_WIDTH = 750;
		/// <summary>
		/// Portrait layout, 750 wide by 1334 high.
		/// </summary>
		public const int SCREEN_HEIGHT = 1334;
		public const int LOW_SCREEN_WIDTH = 540;
		public const int FPS = 60;
		public const int LOW_FPS = 30;

		/// <summary>
		/// The standard HTTP success status, typed long to match response codes such as
		/// UnityWebRequest.responseCode.
		/// </summary>
		public const long HTTP_OK = 200;

		// レース
		public const int MAX_PLAYER = 4;
		public const float RESULT_SKIP_SPEED = 4.0f;
		public static readonly string[] PLAYER_COLOR_NAME = { "#ff4b4b", "#4b8cff", "#3cc83c", "#ffc81e" };
		/// <summary>
		/// Each channel is the hex byte divided by 255: 0x4b is 75 and 75/255 ≈ 0.294, so the
		/// second entry is #4b8cff.
		/// </summary>
		public static readonly Color[] PLAYER_COLOR = {
			new Color(1f, 0.294f, 0.294f), new Color(0.294f, 0.549f, 1f), new Color(0.235f, 0.784f, 0.235f), new Color(1f, 0.784f, 0.118f)
		};

		// キャンペーン
		public const string CAMPAIGN_BONUS_COLOR_NAME = "#ff6e00";
		/// <summary>
		/// Same colour as the string above: 0x6e is 110, and 110/255 ≈ 0.431.
		/// </summary>
		public static readonly Color CAMPAIGN_BONUS_COLOR = new Color(1f, 0.431f, 0f);
	}
}
