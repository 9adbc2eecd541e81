/*
 * Defines one commentary row and three nested enums: Condition, FaceType and RaceType. The
 * [System.Serializable] attribute lets Unity store a list of these rows inside
 * CommentaryMasterAsset. Each enum starts at 1, so 0 matches no member. In Condition and FaceType
 * only the first member has an explicit number, so every later member's number depends on where it
 * sits in the list.
 */
using UnityEngine;

[System.Serializable]
public class CommentaryMaster
{
  public string id;                  /*!< ID */
  /// <summary>
  /// Stored as a plain int, so any number loads. Only 1 to 60 name a Condition member: for example,
  /// 60 is BOOST_UP, and 0 matches none.
  /// </summary>
  public int condition;              /*!< 発動条件 */
  public string text;                 /*!< セリフ */
  public int type;                   /*!< 実況割合用 */
  public int priority;
  /// <summary>
  /// A plain int with no type link to FaceType; FaceType names only the numbers 1 to 7.
  /// </summary>
  public int face;
  /// <summary>
  /// A plain int; RaceType names only 1 and 2.
  /// </summary>
  public int race;
  
  /// <summary>
  /// Members after START take consecutive numbers, for example HIT_SKILL is 4 and GOAL_1ST is 46.
  /// Inserting or removing a member shifts every later number, which changes which stored int
  /// values match.
  /// </summary>
  public enum Condition
  {
    START = 1,                       /*!< レース開始時 */
    START_SUCCESS,
    USE_ENEMY_SKILL,                 /*!< 敵のスキル発動時 */
    HIT_SKILL,                       /*!< 敵のスキルが当たった時 */
    SKILL_ONE,                       /*!< 通常スキル発動中 */
    SKILL_TWO,                       /*!< 最後のスキル発動中 */
    SKILL_ALL,                       /*!< スキル発動中 */
    RECOVERY_STAMINA,                /*!< スタミナ回復効果発動中 */
    SPEED_UP,                        /*!< スピードアップ中 */
    DASH_UP,                         /*!< ダッシュ力アップ中 */
    STAMINA_UP,                      /*!< スタミナアップ中 */
    ALL_UP,                          /*!< 全能力アップ中 */
    ABILITY_DOWN,                    /*!< 能力ダウン中 */
    HIT_TRAP,                        /*!< トラップにひっかかった時 */
    HIT_ENEMY,                       /*!< 敵と接近時 */
    USE_ITEM,                        /*!< アイテム使用中 */
    USE_ENEMY_ITEM,                  /*!< 敵アイテム使用中 */
    GET_ITEM,                        /*!< 新たなアイテムを取得した時 */
    GET_TREASURE,                    /*!< お宝箱を取得した時 */
    STAMINA30,                       /*!< スタミナが30％以下の時 */
    STAMINA10,                       /*!< スタミナが10％以下の時 */
    STAMINA0,                        /*!< スタミナが0％以下の時 */
    STAMINA0_5SEC,                   /*!< スタミナが0％以下の時0.5秒ごと */
    CHANGE_CHARACTER,                /*!< キャラクターチェンジ */
    USE_BOOST,                       /*!< ブーストスキル発動中 */
    BREAK_TRAP,                      /*!< トラップを避けた時 */
    RANK_UP,                         /*!< 現在順位が上がった時 */
    RANK_1ST,                        /*!< 1位をキープしている時 */
    RANK_DOWN,                       /*!< 現在順位が下がり続けている時 */
    PASSAGE_1ST,                     /*!< 1位を通過した時 */
    PASSAGE_2ND,                     /*!< 2位を通過した時 */
    PASSAGE_3RD,                     /*!< 3位を通過した時 */
    PASSAGE_4TH,                     /*!< 4位を通過した時 */
    AILMENT,                         /*!< デバフ中(のぼせ、がんも) */
    LEAD_1BLOCK,                     /*!< 1つ以上先にいる時 */
    BEHIND_1BLOCK,                   /*!< 1つ以上後にいる時 */
    BOTHER_CHARA,                    /*!< 邪魔演出 */
    LAST_SPURT,                      /*!< 最後の力を発揮した時 */
    REMAINING_60SEC,                 /*!< 制限時間残り60秒 */
    REMAINING_30SEC,                 /*!< 制限時間残り30秒 */
    REMAINING_10SEC,                 /*!< 制限時間残り10秒 */
    REMAINING_5SEC,                  /*!< 制限時間残り5秒 */
    TIME_UP,                         /*!< 時間切れ */
    NO_ACTION,                       /*!< 何もしていない */
    GOAL_ENEMY,                      /*!< ゴールした時(敵) */
    GOAL_1ST,                        /*!< 1位 */
    GOAL_2ND,                        /*!< 2位 */
    GOAL_3RD,                        /*!< 3位 */
    GOAL_4TH,                        /*!< 4位 */
    DEAD_HEAT_2,                     /*!< 2着同着 */
    DEAD_HEAT_3,                     /*!< 3着同着 */
    DEAD_HEAT_4,                     /*!< 4着同着 */
    GOAL_10SEC_OVER,                 /*!< ゴール自分より10秒以上遅い */
    GOAL_2SEC_OVER,                  /*!< ゴール自分より2秒以上遅い */
    GOAL_2SEC_LESS,                  /*!< ゴール自分より1秒以下早い */
    HIT_BOSS_ATTACK,                 /*!< ボスの攻撃が当たった時 */
    JUMP,                            /*!< ジャンプ角を踏んだ時 */
    HIT_SWITCH,                      /*!< 赤スイッチに当たった時 */
    USE_BARRIER,                     /*!< 敵のバリアを発動中 */
    BOOST_UP,                        /*!< スタミナを消費してブースト中 */
  }
  
  /// <summary>
  /// NORMAL is 1 and VILLAIN is 7; reordering renumbers every member after NORMAL.
  /// </summary>
  public enum FaceType
  {
    NORMAL = 1,	                     /*!< normal */
    SMILE,		                       /*!< 喜び */
    ANGER,		                       /*!< 怒// */
    SURPRISE,	                       /*!< 驚き */
    CRY,		                         /*!< 泣き */
    MOTIVATION,	                     /*!< やる気 */
    VILLAIN,	                       /*!< 悪者 */
  };
  
  /// <summary>
  /// Both members have explicit numbers, so reordering them keeps 1 and 2.
  /// </summary>
  public enum RaceType
  {
    ALL = 1,   // 万能ミル
    CHICKEN = 2,      // チキン
  };
}
