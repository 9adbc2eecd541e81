/*
 * ScriptableObject list of tutorial leader skills, stored by MasterData under list position.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialLeaderSkillMasterAsset : ScriptableObject {
    public List<TutorialLeaderSkillMaster> data = new List<TutorialLeaderSkillMaster>();
}
