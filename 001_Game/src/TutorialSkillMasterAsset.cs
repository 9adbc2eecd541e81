/*
 * ScriptableObject list of tutorial skills, stored by MasterData under list position.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialSkillMasterAsset : ScriptableObject {
    public List<TutorialSkillMaster> data = new List<TutorialSkillMaster>();
}
