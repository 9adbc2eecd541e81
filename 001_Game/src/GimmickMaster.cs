/*
 * Builds one gimmick definition from the GimmickData of a quest-start response. Both constructors
 * can be used: the empty one for manual filling, and the other, which hands straight to
 * SetResponseData. Most response fields are strings parsed with StringUtil.ToInt, while the three
 * sound ids are kept as raw strings. The TYPE_ constants and the two unprefixed ones give names to
 * the numbers that type can hold.
 */
using System.Collections.Generic;
using Game.Core.Net;
using Base.Util;


public class GimmickMaster
{
  public int id;
  public int type;
  public int desirable;

  public List<float> param = new List<float>();
  public List<float> time = new List<float>();

  /// <summary>
  /// Fixed length 5, filled in place by SetResponseData from animation_id1 to animation_id5, so the
  /// same array instance is reused across calls.
  /// </summary>
  public int[] productionIds = new int[5];
  /// <summary>
  /// Fixed length 3; a new instance holds three nulls until SetResponseData copies in the
  /// effect_value3 strings.
  /// </summary>
  public string[] soundIds = new string[3];
  public int positionAddValue;

  //登場ギミック
  public const int	TYPE_SPEED_UP_BOARD	= 1;	 // スピードアップ板
  public const int	TYPE_STAMINA_RECOVERY_BOARD	= 2;	 // スタミナ回復板
  public const int	TYPE_OBSTACLE	= 3;	 // 障害物
  public const int	TYPE_STUMP	= 4;	 // 切り株
  public const int	TYPE_IRON_WALL	= 5;	 // 鉄壁
  public const int	TYPE_ANT_LION	= 6;	 // あり地獄
  public const int	TYPE_STAMINA_DECREASE_BOX	= 7;	 // スタミナ減少箱
  public const int	TYPE_SPIDER_NEST	= 8;	 // くもの巣
  /// <summary>
  /// The numbering jumps from 8 to 11, so 9 and 10 are not defined here. Compare against these
  /// constants rather than assuming a contiguous range.
  /// </summary>
  public const int	TYPE_BLACK_INK_OCTOPUS	= 11;	 // 黒い墨を吹くたこ
  public const int	TYPE_TRANSPORTATION_DALLS	= 12;	 // 輸送ツミ木
  public const int	TYPE_NO_BOOST_MARK	= 13;	 // ブーストターン禁止マーク
  public const int	TYPE_SKILL_IMPOSSIBLE	= 14;	 // スキル使用不可
  public const int	TYPE_ITEM_DISABLED_SIGN	= 15;	 // アイテム使用不可
  public const int	TYPE_CHARACTER_FORCED_CHANGE_MARKER	= 16;	 // 自動キャラ強制チェンジ
  public const int	TYPE_LANE_CHANGE_DISABLED_SIGN	= 17;	 // レーンチェンジ不可
  public const int	TYPE_CHARA_CHANGE_NOT_ALLOWED_SIGN	= 18;	 // キャラチェンジ不可
  public const int	TYPE_SKILL_INCREASE_BOX	= 19;	 // スキルポイント回復箱
  public const int	TYPE_BOOST_INCREASE_BOX	= 20;	 // ブーストポイント回復箱
  public const int	TYPE_RED_SWITCH	= 21;	 // 赤スイッチ
  public const int	TYPE_GOLD_SWITCH	= 22;	 // 金スイッチ
  public const int	TYPE_JUMP_TRAP	= 23;	 // トラップ（ジャンプ）
  public const int	TYPE_HIYOKO_BOX	= 24;	 // ひよこボックス
  public const int	TYPE_POISON_MUSHROOM	= 25;	 // 毒キノコ
  public const int	TYPE_GUERILLA_HEAVY_RAIN	= 26;	 // ゲリラ豪雨
  /// <summary>
  /// These two lack the TYPE_ prefix but continue the same number series, 27 and 28.
  /// </summary>
  public const int	TIRE_BARRIER = 27;   // タイヤバリア
  public const int	PUDDLE = 28;        // 泥溜まり


  /// <summary>
  /// Leaves param and time empty, productionIds all 0 and soundIds all null until SetResponseData
  /// runs.
  /// </summary>
  public GimmickMaster()
  {
  }

  public GimmickMaster(int id, QuestStartResponse.GimmickData data)
  {
    this.SetResponseData(id, data);
  }

  /// <summary>
  /// Overwrites every field from data, so the same instance can be refilled with another response.
  /// </summary>
  public void SetResponseData(int id, QuestStartResponse.GimmickData data)
  {
    this.id = id;
    this.type = StringUtil.ToInt(data.animation_kind);

    this.productionIds[0] = StringUtil.ToInt(data.animation_id1);
    this.productionIds[1] = StringUtil.ToInt(data.animation_id2);
    this.productionIds[2] = StringUtil.ToInt(data.animation_id3);
    this.productionIds[3] = StringUtil.ToInt(data.animation_id4);
    this.productionIds[4] = StringUtil.ToInt(data.animation_id5);

    this.soundIds[0] = data.effect_value3_1;
    this.soundIds[1] = data.effect_value3_2;
    this.soundIds[2] = data.effect_value3_3;

    this.desirable = StringUtil.ToInt(data.advantage);
    this.positionAddValue = StringUtil.ToInt(data.position_kind);
    // Clearing before adding keeps exactly three entries in each list even when this runs twice on
    // one instance. Index 0 to 2 comes from the matching _1 to _3 fields.
    this.param.Clear();
    this.time.Clear();
    // Values are parsed as ints and widened to float when stored in the List<float>.
    this.param.Add(StringUtil.ToInt(data.effect_value1_1));
    this.param.Add(StringUtil.ToInt(data.effect_value1_2));
    this.param.Add(StringUtil.ToInt(data.effect_value1_3));
    this.time.Add(StringUtil.ToInt(data.effect_value2_1));
    this.time.Add(StringUtil.ToInt(data.effect_value2_2));
    this.time.Add(StringUtil.ToInt(data.effect_value2_3));
  }
}
