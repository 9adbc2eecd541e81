/*
 * Unity ScriptableObject asset that holds PartnerAiMaster rows; data starts empty, never null.
 */
using UnityEngine;
using System.Collections.Generic;

public class PartnerAiMasterAsset : ScriptableObject
{
  public List<PartnerAiMaster> data = new List<PartnerAiMaster>();
}
