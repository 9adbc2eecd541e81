/*
 * Serializable shapes for server replies. BaseResponse holds the fields every reply carries, and
 * BaseConnection and BaseSynchronizedConnection read them after decoding. The other classes
 * describe campaigns and items nested in replies. Every value is kept as a string, so callers
 * parse numbers, flags and times themselves.
 */
namespace Game.Core.Net
{
	using System;


	/// <summary>
	/// 基底レスポンス.
	/// </summary>
	[Serializable]
	public class BaseResponse
	{
		public string status;
		/// <summary>
		/// Passed to ServerDateTime.SetNow for each decoded reply.
		/// </summary>
		public string now;
		public string today;
		public string version_ios;
		/// <summary>
		/// Only the Android version is handed to BaseSystem.SetVersion, together with version_data;
		/// version_ios is not read there.
		/// </summary>
		public string version_android;
		public string version_data;
		/// <summary>
		/// When present, SaveMember stores its uuid, token and refresh token and forwards the
		/// member data to the player data.
		/// </summary>
		public MemberResponse member;

		/// <summary>
		/// Initialized empty, so a fresh instance has no null list.
		/// </summary>
		public System.Collections.Generic.List<CampaignResponse> campaigns = new System.Collections.Generic.List<CampaignResponse>();

		/// <summary>
		/// A non-empty message is copied into the connection's error whenever no error was set
		/// before, so the server reports failures through it.
		/// </summary>
		public string message;
		/// <summary>
		/// A non-null value makes BaseSynchronizedConnection throw MaintenanceException before
		/// member data is saved.
		/// </summary>
		public Maintenance maintenance;
		/// <summary>
		/// Free-form key/value pairs; the "url_maintenance" entry is read when maintenance is set.
		/// </summary>
		public System.Collections.Generic.Dictionary<string, string> variable;

		/// <summary>
		/// メンテナンス.
		/// </summary>
		[Serializable]
		public class Maintenance
		{
			public string content;
			public string start_on;
			public string end_on;
		}

	}



	/// <summary>
	/// 恒常キャンペーン.
	/// </summary>
	[Serializable]
	public class CampaignResponse
	{
		public string	id;
		public string	name;
		public string	kind;
		public string	target_kind;
		public string[]	target_ids;
		public string	effect_value;
		public string	image_path;
		public string	start_on;
		public string	end_on;

		// クライアントサイド enum
		public enum CampaignKind
		{
			/// <summary>
			/// スタミナ消費量軽減キャンペーン.
			/// </summary>
			STAMINA_NOT_DECREASE = 1,

			/// <summary>
			/// 特定の時短アイテムを使うと確率で時短を一段階多くできるキャンペーン.
			/// </summary>
			TRAINING_SUCCESS = 2,

			/// <summary>
			/// 特定のキャラクターを強化するときに獲得できる経験値が増えるキャンペーン.
			/// </summary>
			CHARACTER_EXP_BONUS = 3,

			/// <summary>
			/// 特定の時短アイテムを使うとトレーニング時間が短くなるキャンペーン.
			/// </summary>
			TRAINING_SHORTENING = 4
		}
	}



	/// <summary>
	/// アイテムレスポンスのデータ.
	/// </summary>
	[Serializable]
	public class ItemResponseData
	{
		public string item_kind_id;
		public string name;
		public string content;
		public string max;
		public string flg_use_race;
		public string pocket;
		public string image_path;

		public string animation_kind;
		public string animation_id1;
		public string animation_id2;
		public string animation_id3;
		public string animation_id4;

		public string effect_kind1;
		public string effect_value1_1;
		public string effect_value1_2;
		public string effect_value1_3;
		public string effect_sound1;

		public string effect_kind2;
		public string effect_value2_1;
		public string effect_value2_2;
		public string effect_value2_3;
		public string effect_sound2;

		public string effect_kind3;
		public string effect_value3_1;
		public string effect_value3_2;
		public string effect_value3_3;
		public string effect_sound3;

		public string target_character;
		public string advantage;
		public string position_kind;
	}
}
