/*
 * Plain data holders with no behaviour. RaceStatisticalData collects per-race counters, flags and
 * id lists; its lists start empty so callers can add entries without a null check, and multiCheat
 * is fixed at four entries. WeatherData keeps each weather entry's fields as raw strings next to a
 * Type enum.
 */
using System;
using System.Collections.Generic;


///===================================================================================================
/// <summary>
/// レース統計データ保持クラス.
/// </summary>
///===================================================================================================
public class RaceStatisticalData
{
	/// <summary>レース秒数.</summary>
	public float seconds;

	/// <summary>最高速度秒.</summary>
	public float speedMax;

	/// <summary>スピン回復回数.</summary>
	public int spinCount;

	/// <summary>ユニット登場時のアイテムID.</summary>
	public string unitItemId;

	/// <summary>アイテム取得ID配列.</summary>
	public List<string> itemIds = new List<string>();

	/// <summary>アイテム取得回数.</summary>
	public int itemHitCount;

	/// <summary>ブースト獲得回数.</summary>
	public int boostCount;

	/// <summary>スキル発動回数.</summary>
	public int skillHitCount;

	/// <summary>使用スキル配列.</summary>
	public List<string> skillIds = new List<string>();

	/// <summary>ボスへの攻撃回数.</summary>
	public int bossHitCount;

	/// <summary>切り替え回数.</summary>
	public int changeCount;

	/// <summary>スタミナ0の回数.</summary>
	public int staminaZeroCount;

	/// <summary>スタートダッシュ判定.</summary>
	public bool isStartDash;

	/// <summary>直接倒した判定.</summary>
	public bool isBossDestroyedByMe;

	/// <summary>ボス撃破判定.</summary>
	public bool isBossDestroyed;

	/// <summary>ブースト破壊の敵数.</summary>
	public int brokenByBoostCount;

	/// <summary>障害物衝突回数.</summary>
	public int hitObstacleCount;

	/// <summary>敵衝突回数.</summary>
	public int hitEnemyCount;

	/// <summary>チートユーザー判定.</summary>
	public int cheat;

	/// <summary>マルチ用チート判定.</summary>
	public int[] multiCheat = new int[4];

	/// <summary>カウント対象アイテムID配列.</summary>
	public List<int> countItemIds = new List<int>();

	/// <summary>分岐点成功情報.</summary>
	public List<string> treasureIds = new List<string>();
}


///===================================================================================================
/// <summary>
/// 天候情報.
/// </summary>
///===================================================================================================
public class WeatherData
{
	/// <summary>
	/// 種別.
	/// </summary>
	public enum Type
	{
		/// <summary>
		/// NONE is 0 and the rest follow in order, so SUN is 1, RAIN is 2 and TAILWIND is 7.
		/// </summary>
		NONE = 0,
		SUN,
		RAIN,
		FOG,
		SANDSTORM,
		SNOW,
		HEADWIND,
		/// <summary>
		/// TAILWIND is the last member; adding a new type after it keeps every existing number
		/// unchanged, while inserting one earlier shifts the values of all members below it.
		/// </summary>
		TAILWIND,
	};


	/// <summary>ID.</summary>
	public string id;

	/// <summary>名称.</summary>
	public string name;

	/// <summary>Image Path.</summary>
	public string image_path;

	/// <summary>効果種類.</summary>
	public string effect_kind;

	/// <summary>効果値.</summary>
	public string effect_value;

	/// <summary>アニメーション.</summary>
	public string animation_id;

	/// <summary>内容.</summary>
	public string content;
}
