/*
 * Static lookups that take assets by name out of bundles AssetBundleManager has already loaded,
 * without starting any download. Every getter goes through Get, so each one returns null while its
 * bundle is not loaded. The name helpers build the bundle and asset names that the loading code
 * and the getters must agree on. A character's bundle, for example, is "character/" plus its id
 * and holds a main asset named by the id and a UI asset with a "ui_" prefix. Some getters take the
 * bundle name from the caller, as the gacha cannon and login bonus getters do.
 */
namespace Game.Core.Data
{
	using AssetBundles;
	using UnityEngine;

	/// <summary>
	/// 読み込み済みアセットバンドルの中身を取り出す窓口 (AssetLoader が読み込んだバンドル).
	/// Every getter returns null while its bundle is not loaded.
	/// </summary>
	public static class AssetData
	{
		public const string MASTER_BUNDLE_NAME = "master";
		public const string SOUND_BUNDLE_NAME = "sound";
		public const string CHARACTER_ICON_BUNDLE_NAME = "character_icon";
		public const string ITEM_ICON_BUNDLE_NAME = "item_icon";
		public const string SHOP_ITEM_ICON_BUNDLE_NAME = "shop_item_icon";
		public const string CAMPAIGN_LABEL_BUNDLE_NAME = "campaign_label";
		public const string WEATHER_BUNDLE_NAME = "weather";
		public const string TIPS_BUNDLE_NAME = "tips";
		public const string LOBBY_STAMP_BUNDLE_NAME = "lobby_stamp";
		public const string ARENA_KEY_VISUAL_BUNDLE_NAME = "arena_key_visual";
		public const string EFFECT_BUNDLE_NAME = "effect";
		public const string GACHA_BUTTON_BUNDLE_NAME = "gacha_button";
		public const string COLLECTION_BUNDLE_NAME = "collection";
		public const string FRIEND_RACE_BUNDLE_NAME = "friend_race";

		public static T Get<T>(string assetBundleName, string assetName) where T : Object
		{
			var bundle = AssetBundleManager.GetLoadedAssetBundle(assetBundleName);
			// LoadAsset runs synchronously on the loaded bundle on every call; nothing is cached
			// here.
			return bundle == null ? null : bundle.LoadAsset<T>(assetName);
		}

		public static T GetMaster<T>(string name) where T : Object
		{
			return Get<T>(MASTER_BUNDLE_NAME, name);
		}

		public static AudioClip GetSound(string name)
		{
			return Get<AudioClip>(SOUND_BUNDLE_NAME, name);
		}

		public static bool IsLoadedSoundBundle()
		{
			return AssetBundleManager.IsLoadedBundle(SOUND_BUNDLE_NAME);
		}

		public static string GetSceneBundleName(string sceneName)
		{
			// Lower-cased so that scene names map to bundle names: "Home" gives "scene/home".
			return "scene/" + sceneName.ToLower();
		}

		public static string GetCharacterBundleName(int id)
		{
			return "character/" + id;
		}

		public static string GetUiCharacterPrefabName(int id)
		{
			return "ui_" + id;
		}

		public static string GetBossBundleName(int id)
		{
			return "boss/" + id;
		}

		public static string GetEventBgBundleName(string name)
		{
			return "event_bg/" + name;
		}

		public static T GetCharacter<T>(int id) where T : Object
		{
			// The main asset is named by the id: id 12 loads "12" from "character/12".
			return Get<T>(GetCharacterBundleName(id), id.ToString());
		}

		public static T GetUiCharacter<T>(int id) where T : Object
		{
			// Same bundle as GetCharacter, but for id 12 the asset is "ui_12".
			return Get<T>(GetCharacterBundleName(id), GetUiCharacterPrefabName(id));
		}

		public static T GetBoss<T>(int id) where T : Object
		{
			// Boss bundles follow the character layout: "boss/7" holds an asset named "7" for id
			// 7.
			return Get<T>(GetBossBundleName(id), id.ToString());
		}

		public static T GetBossEffect<T>(int id, string name) where T : Object
		{
			return Get<T>(GetBossBundleName(id), name);
		}

		public static Sprite GetCharacterIcon(int id)
		{
			return Get<Sprite>(CHARACTER_ICON_BUNDLE_NAME, id.ToString());
		}

		public static Sprite GetItemIcon(int id)
		{
			// Forwards the number as a string so both overloads read the same names.
			return GetItemIcon(id.ToString());
		}

		public static Sprite GetItemIcon(string id)
		{
			return Get<Sprite>(ITEM_ICON_BUNDLE_NAME, id);
		}

		public static Sprite GetShopItemIcon(string name)
		{
			return Get<Sprite>(SHOP_ITEM_ICON_BUNDLE_NAME, name);
		}

		public static Sprite GetCampaignLabel(string name)
		{
			return Get<Sprite>(CAMPAIGN_LABEL_BUNDLE_NAME, name);
		}

		public static Sprite GetWeatherIcon(string name)
		{
			return Get<Sprite>(WEATHER_BUNDLE_NAME, name);
		}

		public static Sprite GetTips(int id)
		{
			return Get<Sprite>(TIPS_BUNDLE_NAME, id.ToString());
		}

		public static Sprite GetLobbyStampIcon(string name)
		{
			return Get<Sprite>(LOBBY_STAMP_BUNDLE_NAME, name);
		}

		public static Sprite GetArenaKeyVisual(string name)
		{
			return Get<Sprite>(ARENA_KEY_VISUAL_BUNDLE_NAME, name);
		}

		public static Sprite GetArenaKeyVisualBg(string name)
		{
			// The arena images share one bundle and differ only by suffix: for a name x the
			// background is x_bg, and the symbol and attribute follow the same pattern.
			return Get<Sprite>(ARENA_KEY_VISUAL_BUNDLE_NAME, name + "_bg");
		}

		public static Sprite GetArenaSymbol(string name)
		{
			return Get<Sprite>(ARENA_KEY_VISUAL_BUNDLE_NAME, name + "_symbol");
		}

		public static Sprite GetArenaAttribute(string name)
		{
			return Get<Sprite>(ARENA_KEY_VISUAL_BUNDLE_NAME, name + "_attribute");
		}

		public static Sprite GetGachaButton(string name)
		{
			return Get<Sprite>(GACHA_BUTTON_BUNDLE_NAME, name);
		}

		public static Sprite GetGachaCannon(string bundleName, string name)
		{
			return Get<Sprite>(bundleName, name);
		}

		public static Sprite GetCollectionPennant(string name)
		{
			return Get<Sprite>(COLLECTION_BUNDLE_NAME, name);
		}

		public static Sprite GetFriendRaceThumbnail(string name)
		{
			return Get<Sprite>(FRIEND_RACE_BUNDLE_NAME, name);
		}

		/// <summary>
		/// A login bonus's images lie in the bundle its image path names.
		/// </summary>
		public static Sprite GetLoginBonusMain(string bundleName)
		{
			// Each login bonus bundle holds the fixed asset names main, flame and decoration.
			return Get<Sprite>(bundleName, "main");
		}

		public static Sprite GetLoginBonusFlame(string bundleName)
		{
			return Get<Sprite>(bundleName, "flame");
		}

		public static Sprite GetLoginBonusDecoration(string bundleName)
		{
			return Get<Sprite>(bundleName, "decoration");
		}
	}
}
