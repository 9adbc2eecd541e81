using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Editor asset list of rank rows. It starts empty.
/// </summary>
public class HiyokoBoxRankMasterAsset : ScriptableObject
{
  public List<HiyokoBoxRankMaster> data = new List<HiyokoBoxRankMaster>();
}
