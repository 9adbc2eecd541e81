/*
 * Describes one race item, filled from either an ItemResponseData or a quest-start RaceItemData.
 * Each constructor calls the SetResponsData overload that matches its argument. The two overloads
 * parse the same fields in the same way with StringUtil; they differ only in that the
 * ItemResponseData one also sets canUsedRace. Get returns a definition by id from the
 * raceItemMaster dictionary of the MasterData singleton.
 */
using System.Collections.Generic;
using Game.Core.Net;
using Base.Util;

public class RaceItemMaster
{
  public int id;
  public string name;
  public int type;
  public int pocket;
  public int maxCount;
  public string description;
  public int desirable;
  public int positionType;
  public int animationType;
  public bool canUsedRace;

  public List<float> param = new List<float>();
  public List<float> time = new List<float>();

  /// <summary>
  /// Fixed length 5, written in place by both SetResponsData overloads. Slot 4 holds effect_kind1,
  /// not an animation id field.
  /// </summary>
  public int[] animationIds = new int[5];
  /// <summary>
  /// Fixed length 3; the entries stay null until a SetResponsData call copies the effect_value3
  /// strings.
  /// </summary>
  public string[] soundIds = new string[3];

  public RaceItemMaster()
  {
  }

  public RaceItemMaster(int id, ItemResponseData data)
  {
    this.SetResponsData(id, data);
  }

  public RaceItemMaster(int id, QuestStartResponse.RaceItemData data)
  {
    this.SetResponsData(id, data);
  }

  /// <summary>
  /// Overwrites every scalar field from data, so an instance can be refilled.
  /// </summary>
  public void SetResponsData(int id, ItemResponseData data)
  {
    this.id = id;
    this.name = data.name;
    this.type = StringUtil.ToInt(data.item_kind_id);
    this.pocket = StringUtil.ToInt(data.pocket);
    this.maxCount = StringUtil.ToInt(data.max);
    this.description = data.content;
    this.desirable = StringUtil.ToInt(data.advantage);
    this.positionType = StringUtil.ToInt(data.position_kind);
    this.animationType = StringUtil.ToInt(data.animation_kind);

    this.animationIds[0] = StringUtil.ToInt(data.animation_id1);
    this.animationIds[1] = StringUtil.ToInt(data.animation_id2);
    this.animationIds[2] = StringUtil.ToInt(data.animation_id3);
    this.animationIds[3] = StringUtil.ToInt(data.animation_id4);
    this.animationIds[4] = StringUtil.ToInt(data.effect_kind1);  // ポケット持ちもの条件に使っていたので、再度していしなおした。

    this.soundIds[0] = data.effect_value3_1;
    this.soundIds[1] = data.effect_value3_2;
    this.soundIds[2] = data.effect_value3_3;
    // True only for the exact string "1": "0", "true" and null all give false.
    this.canUsedRace = (data.flg_use_race == "1");

    // The lists are cleared first so they hold exactly three entries each, index 0 to 2 from the
    // _1 to _3 fields. The ints parsed here are stored as floats.
    this.param.Clear();
    this.time.Clear();
    this.param.Add(StringUtil.ToInt(data.effect_value1_1));
    this.param.Add(StringUtil.ToInt(data.effect_value1_2));
    this.param.Add(StringUtil.ToInt(data.effect_value1_3));
    this.time.Add(StringUtil.ToInt(data.effect_value2_1));
    this.time.Add(StringUtil.ToInt(data.effect_value2_2));
    this.time.Add(StringUtil.ToInt(data.effect_value2_3));
  }

  /// <summary>
  /// Same mapping as the ItemResponseData overload, but read from the quest-start RaceItemData.
  /// </summary>
  public void SetResponsData(int id, QuestStartResponse.RaceItemData data)
  {
    this.id = id;
    this.name = data.name;
    this.type = StringUtil.ToInt(data.item_kind_id);
    this.pocket = StringUtil.ToInt(data.pocket);
    this.maxCount = StringUtil.ToInt(data.max);
    this.description = data.content;
    this.desirable = StringUtil.ToInt(data.advantage);
    this.positionType = StringUtil.ToInt(data.position_kind);
    this.animationType = StringUtil.ToInt(data.animation_kind);

    this.animationIds[0] = StringUtil.ToInt(data.animation_id1);
    this.animationIds[1] = StringUtil.ToInt(data.animation_id2);
    this.animationIds[2] = StringUtil.ToInt(data.animation_id3);
    this.animationIds[3] = StringUtil.ToInt(data.animation_id4);
    this.animationIds[4] = StringUtil.ToInt(data.effect_kind1);  // ポケット持ちもの条件に使っていたので、再度していしなおした。

    this.soundIds[0] = data.effect_value3_1;
    this.soundIds[1] = data.effect_value3_2;
    this.soundIds[2] = data.effect_value3_3;

    // Clearing keeps each list at three entries even when the item is refilled.
    this.param.Clear();
    this.time.Clear();
    this.param.Add(StringUtil.ToInt(data.effect_value1_1));
    this.param.Add(StringUtil.ToInt(data.effect_value1_2));
    this.param.Add(StringUtil.ToInt(data.effect_value1_3));
    this.time.Add(StringUtil.ToInt(data.effect_value2_1));
    this.time.Add(StringUtil.ToInt(data.effect_value2_2));
    this.time.Add(StringUtil.ToInt(data.effect_value2_3));
  }
  /// <summary>
  /// An unknown id returns null rather than throwing, so callers must check the result.
  /// </summary>
  public static RaceItemMaster Get(int id)
  {
    Dictionary<int, RaceItemMaster> master = MasterData.GetInstance().raceItemMaster;
    if (!master.ContainsKey(id)) return null;
    return master[id];
  }
}
