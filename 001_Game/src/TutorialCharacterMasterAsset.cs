/*
 * ScriptableObject list of tutorial characters, stored by MasterData under list position.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialCharacterMasterAsset : ScriptableObject {
    public List<TutorialCharacterMaster> data = new List<TutorialCharacterMaster>();
}
