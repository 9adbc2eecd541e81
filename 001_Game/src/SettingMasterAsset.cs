/*
 * Unity ScriptableObject asset that holds SettingMaster rows; data starts empty, never null.
 */
using UnityEngine;
using System.Collections.Generic;

public class SettingMasterAsset : ScriptableObject
{
  public List<SettingMaster> data = new List<SettingMaster>();
}
