/*
 * ScriptableObject of ticker rows, indexed by id in MasterData.SetTickerMaster.
 */
using UnityEngine;
using System.Collections.Generic;

public class TickerMasterAsset : ScriptableObject {
    public List<TickerMaster> data = new List<TickerMaster>();
}
