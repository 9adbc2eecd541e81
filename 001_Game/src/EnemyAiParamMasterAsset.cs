/*
 * Unity ScriptableObject asset that holds EnemyAiParamMaster rows; data starts empty, never null.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyAiParamMasterAsset : ScriptableObject
{
  public List<EnemyAiParamMaster> data = new List<EnemyAiParamMaster>();
}
