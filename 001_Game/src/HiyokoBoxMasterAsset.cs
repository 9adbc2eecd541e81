using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Editor asset list of box rows. It starts empty.
/// </summary>
public class HiyokoBoxMasterAsset : ScriptableObject
{
  public List<HiyokoBoxMaster> data = new List<HiyokoBoxMaster>();
}
