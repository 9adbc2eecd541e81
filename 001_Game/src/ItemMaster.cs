/*
 * Holds one item definition parsed from an ItemResponseData, with the numeric item_kind_id and max
 * converted by StringUtil.ToInt. The static Get looks items up by id in the itemMaster dictionary
 * of the MasterData singleton.
 */
using System.Collections.Generic;
using Game.Core.Net;
using Base.Util;

public class ItemMaster
{
  /// <summary>
  /// These are static readonly, not const, so they cannot be used as switch case labels; compare
  /// them with if instead.
  /// </summary>
  public static readonly int TYPE_DIAMOND = 1;
  public static readonly int TYPE_COIN = 2;
  public static readonly int TYPE_BOOST = 3;
  public static readonly int TYPE_RIGHT = 4;
  public static readonly int TYPE_TICKET = 5;
  public static readonly int TYPE_RECOVERY = 6;
  public static readonly int TYPE_SKILL_UP = 7;
  public static readonly int TYPE_MEDAL = 8;
  public static readonly int TYPE_EVENT = 9;
  public static readonly int TYPE_RACE = 10;
  public static readonly int	ID_PIYO_DIA	= 900101;	 // ピヨダイア
  public static readonly int	ID_PIYO_COIN	= 900201;	 // ピヨコイン

  public int id;
  public string name;
  public int type;
  public int param;
  public int maxCount;
  public string description;

  public ItemMaster()
  {
  }

  public ItemMaster(int id, ItemResponseData data)
  {
    this.SetResponseData(id, data);
  }

  public void SetResponseData(int id, ItemResponseData data)
  {
    this.id = id;
    this.name = data.name;
    this.type = StringUtil.ToInt(data.item_kind_id);
    this.maxCount = StringUtil.ToInt(data.max);
    this.description = data.content;

  }

  /// <summary>
  /// Checks ContainsKey before indexing, so an unknown id returns null instead of throwing
  /// KeyNotFoundException. Callers must handle that null.
  /// </summary>
  public static ItemMaster Get(int id)
  {
    Dictionary<int, ItemMaster> master = MasterData.GetInstance().itemMaster;
    if (!master.ContainsKey(id)) return null;
    return master[id];
  }
}
