/*
 * Describes one leader skill built from a character response's LeaderSkillData. The three nested
 * enums give names to integer codes: Target, Condition and EffectType. None of them has explicit
 * values, so each member's number is its position counted from 0. The stored fields stay plain
 * ints, so no check ties a parsed number to an enum member. SetResponseData parses id, kind,
 * target and the two condition pairs with StringUtil and adds them to the lists.
 */
using System.Collections.Generic;
using Game.Core.Net;
using Base.Util;

public class LeaderSkillMaster
{
  /// <summary>
  /// NULL is 0 and NONE is 1, so a zero target resolves to NULL, not NONE. Later members follow in
  /// order, for example RARITY_5 is 22.
  /// </summary>
  public enum Target
  {
    NULL,                       /*!< NULL */
    NONE,                       /*!< 効果なし */
    ALL,                        /*!< 全キャラクター */
    LEADER,                     /*!< リーダーのみ */
    RUNNING,                    /*!< 生存しているキャラクター */
    NOT_RUNNING,                /*!< 生存していないキャラクター */
    SAME_ATTRIBUTE,             /*!< 属性で判断 */
    GRASS,                      /*!< 草タイプ */
    WATER,                      /*!< 水タイプ */
    SAND,                       /*!< 岩タイプ */
    FIRE,                       /*!< 火タイプ */
    ICE,                        /*!< 氷タイプ */
    POISON,                     /*!< 毒タイプ */
    SAME_WEIGHT,                /*!< キャラクター特性 */
    LIGHT,                      /*!< 軽い */
    MIDDLE,                     /*!< 普通 */
    HEAVY,                      /*!< 重い */
    VERY_HEAVY,                 /*!< 超重い */
    RARITY_1,                   /*!< レアリティ1 */
    RARITY_2,                   /*!< レアリティ2 */
    RARITY_3,                   /*!< レアリティ3 */
    RARITY_4,                   /*!< レアリティ4 */
    RARITY_5                    /*!< レアリティ5 */
  }

  /// <summary>
  /// NONE is 0 and the last member, SPECIFIED_CHARACTER, is 19. Moving a member changes the numbers
  /// of all members after it.
  /// </summary>
  public enum Condition
  {
    NONE,                       /*!< 条件なし */
    SAME_ATTRIBUTE,             /*!< 属性 */
    DIFFERENT_ATTRIBUTE,        /*!< 属性 */
    SPECIFIED_ATTRIBUTE,        /*!< 属性 */
    SAME_WEIGHT,                /*!< 通常、重い、超重い */
    DIFFERENT_WEIGHT,           /*!< 違い */
    SPECIFIED_RARITY,           /*!< レアリティ */
    IS_ACTIVE_LEADER,
    IS_TOP_POSITION,            /*!< 先頭 */
    IS_NOT_TOP_POSITION,        /*!< 先頭以外 */
    IS_LAST_POTISITON,          /*!< 最後尾 */
    SPECIFIED_CHECKPOINT,       /*! 指定チェックポイント */
    IS_ACTIVE_BOSS,		          /* ボスが出現している */
    BREAK_GIMMICK,              /*!< ギミック解除 */
    SPIN,                       /*!< スピン */
    USE_BOOST,                  /*!< ブースト使用 */
    USE_SKILL,                  /*!< スキル使用 */
    USE_ITEM,                   /*!< アイテム使用 */
    HIT_CHARACTER,              /*!< キャラクターへの攻撃ヒット */
    SPECIFIED_CHARACTER,        /*!< 条件キャラ */
  }

  /// <summary>
  /// NONE is 0 and NUSHI_ATTACK_UP is 12, counted by position.
  /// </summary>
  public enum EffectType
  {
    NONE,                       /*!< 効果なし */
    SPEED_UP,                   /*!< スピードアップ */
    STAMINA_UP,                 /*!< 最大スタミナアップ */
    DASH_UP,                    /*!< ダッシュポイントアップ */
    POCKET_UP,                  /*!< ポケット最大値アップ */
    BOOST_LENGTH_UP,            /*!< ブースト距離アップ */
    SKILL_WAIT_SHORTENING,      /*!< スキル待機時間短縮 */
    BOOST_WAIT_SHORTENING,      /*!< ブースト待機時間短縮 */
    SPIN_SHORTENING,            /*!< スピンリロード短縮 */
    STAMINA_RECOVER_SHORTENING, /*!< スタミナ回復短縮 */
    STAMINA_DOWN_EASING,        /*!< スタミナ消費緩和 */
    START_DASH_EASING,          /*!< スタートダッシュ高難易度緩和 */
    NUSHI_ATTACK_UP,
  }

  public int id;
  public string name;
  public string content;
  public int kind;
  public int target;
  public float effectValue;
  /// <summary>
  /// Parallel to conditionValue: condition[i] pairs with conditionValue[i].
  /// </summary>
  public List<int> condition = new List<int>();
  public List<float> conditionValue = new List<float>();

  public LeaderSkillMaster()
  {
  }

  /// <summary>
  /// Delegates to SetResponseData; passing null throws when the method reads data.id.
  /// </summary>
  public LeaderSkillMaster(CharacterResponseData.LeaderSkillData data)
  {
    this.SetResponseData(data);
  }

  /// <summary>
  /// Scalar fields are overwritten, but the two lists are only appended to. After the first call
  /// each list holds two entries; a second call on the same instance grows them to four.
  /// </summary>
  public void SetResponseData(CharacterResponseData.LeaderSkillData data)
  {
    this.id = StringUtil.ToInt(data.id);
    this.name = data.name;
    this.content = data.content;
    this.kind = StringUtil.ToInt(data.kind);
    this.target = StringUtil.ToInt(data.target);
    this.effectValue = StringUtil.ToFloat(data.effect_value);
    // Index 0 comes from condition1 and condition_value1, index 1 from condition2 and
    // condition_value2.
    this.condition.Add(StringUtil.ToInt(data.condition1));
    this.condition.Add(StringUtil.ToInt(data.condition2));
    this.conditionValue.Add(StringUtil.ToFloat(data.condition_value1));
    this.conditionValue.Add(StringUtil.ToFloat(data.condition_value2));
  }
}
