/*
 * Unity ScriptableObject asset holding a serializable list of boss attack entries.
 */
using UnityEngine;
using System.Collections.Generic;


public class BossAttackMasterAsset : ScriptableObject
{
	public List<BossAttackMaster> data = new List<BossAttackMaster>();
}
