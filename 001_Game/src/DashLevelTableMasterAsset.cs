/*
 * Unity ScriptableObject asset that holds DashLevelTableMaster rows; data starts empty, never
 * null.
 */
using UnityEngine;
using System.Collections.Generic;

public class DashLevelTableMasterAsset : ScriptableObject
{
  public List<DashLevelTableMaster> data = new List<DashLevelTableMaster>();
}
