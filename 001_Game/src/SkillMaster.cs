/*
 * Describes one skill parsed from a character response's SkillData. The constructor fills up to
 * five effect slots kept in parallel lists: effectId, type, param and se share an index from 0 to
 * 4, and slot i comes from the effect(i+1) fields. Each param slot is a list of three floats, so
 * param[2][1] is effect3_value2. targetChara holds two entries from effect_target1 and
 * effect_target2. The nested enums give names to the integer codes in these fields, and the loose
 * constants extend two of those number series.
 */
using System.Collections.Generic;
using Game.Core.Net;
using Base.Util;

public class SkillMaster
{
  public string id;
  public string name;
  public int rarity;
  public int levelMax;
  public string description;
  /// <summary>
  /// Parsed with StringUtil.ToFloat from wait_time. waitTimeLevelUp holds the separate
  /// step_shortening_time value.
  /// </summary>
  public float waitTime;
  public int animationType;
  public int auraEffectId;
  public float auraLength;

  public float paramLevelUp;
  public float waitTimeLevelUp;
  public float chargeTime;

  /// <summary>
  /// These continue the AnimationType numbering after TRAP_FALL (44), running from 45 to 56. They
  /// are const ints, not enum members, so casting 45 to AnimationType gives an unnamed enum value.
  /// </summary>
  public const int ANIMATION_TYPE_MULTPLE_TRAP = 45;					// スキルで変わる複数世代のトラップ
  public const int ANIMATION_TYPE_RANDOM_CHARM = 46;					// 設置して、周りのキャラクターに積みし毒のタレが揺れる
  public const int ANIMATION_TYPE_DOUBLELANESHOOT = 47;				// ダブルノーマルショットが撃てる
  public const int ANIMATION_TYPE_OWNSTATUS_CHANGE = 48;				// 自身の移動速度があがる
  public const int ANIMATION_TYPE_SET_EXPLOSION = 49;					// 前方1列地雷設置
  public const int ANIMATION_TYPE_SET_CENTER_EXPLOSION = 50;			// 中央に地雷設置
  public const int ANIMATION_TYPE_BARRIER_HEAL = 51;					// 前方に回復ポイント設置
  public const int ANIMATION_TYPE_SHOOT_HEAL = 52;					// プリンセスのノーマルショットが中央から外側から時計回りするように回復しながら前に進む
  public const int ANIMATION_TYPE_AIM_CONFINE = 53;					// カモフラージュ中にカラスがランダムで三羽くちばしでさして行く
  public const int ANIMATION_TYPE_LANE_DAMAGE = 54;					// 地雷の設置がランダムで一列に数える
  public const int ANIMATION_TYPE_AIM_EXPLOSION = 55;					// トラップがランダムで刺さる
  public const int ANIMATION_TYPE_AHED_TRAP = 56;						// 多段ヒットトラップが3列以上して、１列中央にトラップを設置
  /// <summary>
  /// 26 is one past STATUS_RELEASE (25), the last SkillType member, so it has no SkillType name.
  /// </summary>
  public const int SKILL_TYPE_OWNSTATUS_CHANGE = 26;					// 自分の移動速度があがる（ONはずっと加速、OFFは等速で動く）

  /// <summary>
  /// After the data constructor runs, effectId, type, param and se each hold five entries and
  /// targetChara holds two.
  /// </summary>
  public List<int> effectId = new List<int>();
  public List<int> type = new List<int>();
  /// <summary>
  /// Each inner list holds the three values of one effect slot, in value1, value2, value3 order.
  /// </summary>
  public List<List<float>> param = new List<List<float>>();
  public List<int> targetChara = new List<int>();
  public List<string> se = new List<string>();

  /// <summary>
  /// Leaves every list empty, so indexing param[0] or effectId[0] on such an instance throws
  /// ArgumentOutOfRangeException.
  /// </summary>
  public SkillMaster()
  {
  }

  /// <summary>
  /// Unlike the other masters here, this parses in the constructor and has no refill method. rarity
  /// is read from the reality field.
  /// </summary>
  public SkillMaster(CharacterResponseData.SkillData data)
  {
    this.id = data.id;
    this.name = data.name;
    this.rarity = StringUtil.ToInt(data.reality);
    this.description = data.content;
    this.levelMax = StringUtil.ToInt(data.max_level);
    this.waitTime = StringUtil.ToFloat(data.wait_time);
    this.animationType = StringUtil.ToInt(data.animation_type);
    this.chargeTime = StringUtil.ToFloat(data.charge_time);

    this.effectId.Add(StringUtil.ToInt(data.effect_id1));
    this.effectId.Add(StringUtil.ToInt(data.effect_id2));
    this.effectId.Add(StringUtil.ToInt(data.effect_id3));
    this.effectId.Add(StringUtil.ToInt(data.effect_id4));
    this.effectId.Add(StringUtil.ToInt(data.effect_id5));

    this.type.Add(StringUtil.ToInt(data.effect1_type));
    this.type.Add(StringUtil.ToInt(data.effect2_type));
    this.type.Add(StringUtil.ToInt(data.effect3_type));
    this.type.Add(StringUtil.ToInt(data.effect4_type));
    this.type.Add(StringUtil.ToInt(data.effect5_type));

    // The capacity of 3 only reserves space; each inner list's Count is 0 until the Add calls
    // below.
    this.param.Add(new List<float>(3));
    this.param.Add(new List<float>(3));
    this.param.Add(new List<float>(3));
    this.param.Add(new List<float>(3));
    this.param.Add(new List<float>(3));
    this.param[0].Add(StringUtil.ToFloat(data.effect1_value1));
    this.param[0].Add(StringUtil.ToFloat(data.effect1_value2));
    this.param[0].Add(StringUtil.ToFloat(data.effect1_value3));
    this.param[1].Add(StringUtil.ToFloat(data.effect2_value1));
    this.param[1].Add(StringUtil.ToFloat(data.effect2_value2));
    this.param[1].Add(StringUtil.ToFloat(data.effect2_value3));
    this.param[2].Add(StringUtil.ToFloat(data.effect3_value1));
    this.param[2].Add(StringUtil.ToFloat(data.effect3_value2));
    this.param[2].Add(StringUtil.ToFloat(data.effect3_value3));
    this.param[3].Add(StringUtil.ToFloat(data.effect4_value1));
    this.param[3].Add(StringUtil.ToFloat(data.effect4_value2));
    this.param[3].Add(StringUtil.ToFloat(data.effect4_value3));
    this.param[4].Add(StringUtil.ToFloat(data.effect5_value1));
    this.param[4].Add(StringUtil.ToFloat(data.effect5_value2));
    this.param[4].Add(StringUtil.ToFloat(data.effect5_value3));

    this.targetChara.Add(StringUtil.ToInt(data.effect_target1));
    this.targetChara.Add(StringUtil.ToInt(data.effect_target2));

    this.se.Add(data.se1);
    this.se.Add(data.se2);
    this.se.Add(data.se3);
    this.se.Add(data.se4);
    this.se.Add(data.se5);

    // Read from step_last_value, step_shortening_time, aura_effect_id and aura_activate_weight, in
    // that order.
    this.paramLevelUp = StringUtil.ToFloat(data.step_last_value);
    this.waitTimeLevelUp = StringUtil.ToFloat(data.step_shortening_time);
    this.auraEffectId = StringUtil.ToInt(data.aura_effect_id);
    this.auraLength = StringUtil.ToFloat(data.aura_activate_weight);
  }

  /// <summary>
  /// Every member has an explicit number from 1 to 44, so reordering the lines does not renumber
  /// them.
  /// </summary>
  public enum AnimationType
  {
    THUNDER_BOLT = 1,					// 雷(ミラクル)
    LANE_SHADOW = 2,					// 4レーンに出現する影(ポジ男)
    FROG = 3,							// カエル(陰キャラ)
    GAIN_STATUS = 4,					// ゲインステータス
    HEAL = 5,							// 回復(ネクロ)
    SHOOT = 6,							// バリアショット(モエ この項目削除_七福神と一緒に作るため)
    OLD_BARRIER = 7,					// 仕様を使用していない旧バリアエフェクト
    BOMB = 8,							// 爆弾投下(ファイア) FIRE_BOMB
    CATS_EYE = 9,						// ネコ目(リュウ)
    EGG = 10,							// 玉子(イーグル)
    SET_TRAP = 11,						// トラップ設置(1体)(とりまる 恵美(TOD2PP用意置き))
    ONIOHASHI = 12,						// 鬼の橋(トリックスター)
    GLOVE = 13,							// 投げグローブ(ゴライアス)
    CAT_FLOWER = 14,					// 猫の花(ヒルダ)
    SHOOT_FOLLOW = 15,					// バリアショットの追尾
    TORI_3D = 16,						// 鳥人間(3D Yo)
    COFFIN = 17,						// 棺を使う演出(アイアンメイデン)
    BEAM = 18,							// レーザー(アイザック&マシュー)
    WAVE = 19,							// 波を置きます(申専用)
    CARRY_BOX = 20,						// 自分のレーン前方にある箱を拾って投げる(ヒロイン専用)
    SNIPE = 21,							// 斜めから攻撃する(カップル専用)
    FIRE_RING = 22,						// 炎の輪を前方で発動する(シャルロット専用)
    PUDDING = 23,						// ゼリーを発動する(マリー専用)
    HEAL_DELAY = 24,					// タイマーついた回復アイテム(パペット専用)
    DOUBLE_SHOT = 25,					// ダブルショット(祐介同様の演出)(エイッミ専用)
    MARIA = 26,							// 【マリア専用】失速させるアイテムを投げる
    RUSH = 27,							// 【ギアライド専用】伸びるバネと、加速させる
    ATHENA = 28,						// 【アテナ専用】衝撃
    THEIF = 29,							// 【盗賊専用】投げ小袋
    ARCHER = 30,						// 【アーチャー専用】一列に地雷を設置
    DEVIL = 31,							// 【デビル専用】ブリザード
    DRAGON = 32,						// 【ドラゴン専用】竜巻一定時間発動
    MUSHROOM = 33,						// 【キノコ専用】
    MARY = 34,							// 【メアリー専用】テーブルクロス引き
    TSUKKOMI_ROBO = 35,					// 【ツッコミロボット専用】(ツッコミロボットは人魚専用予定だったが人魚用の発動効果に変更して人魚とトレードで出るようにした
    GENTLEMAN = 36,						// 【緑山専用】狙った場所に踏むと罠
    JUMP = 37,							// 【プロトタイプボーイ専用】ジャンプ
    BARRIER = 38,						// バリア(ガチプリ陽)
    BOOST = 39,							// 【緑君子専用】ブースト
    POLICE = 40,						// 【ケイン専用】自分の周囲のマスにギミック出現
    KNIGHT = 41,						// ナイト ATTACK_HERE
    BERSERKER = 42,						// 使用者を周囲４マスから攻撃して倒す ATTACK_HERE
    LUMBERJACK = 43,					// きこりはきり株を一定時ｋん設置 TRAP_FALL
    TRAP_FALL = 44,						// 【きくちゃん専用】トラップ
  }

  /// <summary>
  /// Skill target (effect_target1/2), numbered from 1 in SkillManager.GetSkillTargets' order; 0 = none.
  /// </summary>
  public enum Target
  {
    /// <summary>
    /// ONE is 1 and each later member adds one, up to SAME_LANE at 17; the values in targetChara
    /// are read against these numbers.
    /// </summary>
    ONE = 1, AHEAD_FIRST, OTHER_ALL, MY_SELF, AHEAD_ONE, BEHIND_ONE, NEW_AHEAD_FIRST, BEHIND_FIRST, LAST,
    RANDOM_OTHER, GRASS, WATER, SAND, FIRE, ICE, POISON, SAME_LANE
  }
  
  /// <summary>
  /// SPIN is 1 and STATUS_RELEASE is 25, counted by position, so moving a member changes every
  /// later number.
  /// </summary>
  public enum SkillType
  {
    SPIN = 1,         /*!< Type:   DURETION    スピン */
    DARKNESS,         /*!< Type:   DURETION    移動停止 */
    HEAL,             /*!< Type:                 回復 */
    SPEED,            /*!< Type:                 加速 */
    DASH,             /*!< Type:   DURETION    ダッシュ速度 */
    MAX_SPEED,        /*!< Type:   DURETION    スピード上限値Up */
    BARRIER,          /*!< Type:   DURETION    ダメージ無効（１回）（バリア）*/
    BARRIER_BREAK,    /*!< Type:                 バリア（有利属性）破壊 */
    SAND_SMOKE,       /*!< Type:   DURETION    バリアショット（.盾使用時）_足止め無効【フリー配布用】*/
    SPEED_DOWN,       /*!< Type:   DURETION    ステータス減少 */
    STAMINA_DOWN,     /*!< Type:                 スタミナ減少 */
    RECOVER_BOOST,    /*!< Type:   DURETION    毎秒間のブーストリカバリーボーナス */
    COFFIN,           /*!< Type:  DURETION    棺桶 */
    SPEED_SET,        /*!< Type:  DURETION    一定速度に減速 */
    ATHENA,           /*!< Type:   DURETION    バリアショット */
    BOOST_DOWN,       /*!< Type:   DURETION    ブーストリカバリ効果-目安来の効果はスキルダウンと共通*/
    LANE_CHANGE_NOT_POSSIBLE,   /*!< Type:  DURETION   レーンチェンジ不可 */
    CHARA_CHANGE_NOT_POSSIBLE,  /*!< Type:  DURETION   キャラチェンジ不可 */
    BOOST_NOT_POSSIBLE,         /*!< Type:  DURETION   ブーストターン不可 */
    JUMP,             /*!< Type: プロトタイプボーイ「ジャンプ」 ボスが逃げるコマンド追加に伴う追加 */
    SPIN_AND_BARRIER_BREAK,   /*!< Type:   DURETION    スピン *@ 祐介用バリア（有利属性）破壊 */
    NEW_BARRIER,      /*!< Type:   DURETION    ダメージ無効（１回）（バリア）*/
    BOOST,            /*!< Type:   DURETION    ブースト */
    HEAL_ALL,         /*!< Type:                 全回復 */
    STATUS_RELEASE,   /*!< Type:                 異常ステータス解除  */
  }
  
  /// <summary>
  /// Numbered 1 to 7 by position, with SPECIAL last at 7.
  /// </summary>
  public enum IconType
  {
    SPIN = 1,
    OJAMA, // Yo
    STATUS_UP,
    RECOVER,
    CHARGE,
    BARRIER,
    SPECIAL // 特殊 UI、エフェクト、セリフ変更をするスキル用の予備
  }
}
