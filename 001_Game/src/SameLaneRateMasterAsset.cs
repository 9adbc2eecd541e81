/*
 * Unity ScriptableObject asset that holds SameLaneRateMaster rows; data starts empty, never null.
 */
using UnityEngine;
using System.Collections.Generic;

public class SameLaneRateMasterAsset : ScriptableObject
{
  public List<SameLaneRateMaster> data = new List<SameLaneRateMaster>();
}
