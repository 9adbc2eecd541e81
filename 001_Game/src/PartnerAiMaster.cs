/*
 * A serializable AI settings row keyed by a string id, with one int per behaviour. The copy
 * constructor duplicates every field one by one, so a new field must also be copied there.
 */
using UnityEngine;

[System.Serializable]
public class PartnerAiMaster
{
  /// <summary>
  /// Kept as strings to match the type of the id field.
  /// </summary>
  public static readonly string ID_PLAYER_AI = "1";
  public static readonly string ID_PARTNER_AI = "2";

  public string id;
  public int aiChangeLane;
  public int aiSkill;
  public int aiChangeChara;
  public int aiDash;
  public int aiGimmick;
  public int aiUseItem;
  public int aiAvoidingFromBoss;
  public int aiTreasure;
  public int aiStartDash;

  public PartnerAiMaster()
  {
  }

  /// <summary>
  /// A null master throws NullReferenceException on the first field read.
  /// </summary>
  public PartnerAiMaster(PartnerAiMaster master)
  {
    id = master.id;
    aiChangeLane = master.aiChangeLane;
    aiSkill = master.aiSkill;
    aiChangeChara = master.aiChangeChara;
    aiDash = master.aiDash;
    aiGimmick = master.aiGimmick;
    aiUseItem = master.aiUseItem;
    aiAvoidingFromBoss = master.aiAvoidingFromBoss;
    aiTreasure = master.aiTreasure;
    aiStartDash = master.aiStartDash;
  }
}
