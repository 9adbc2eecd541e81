using UnityEngine;
using Game.Core.Data;

/// <summary>
/// Serializable row type for the bundled tutorial leader skill table.
/// </summary>
[System.Serializable]
public class TutorialLeaderSkillMaster
{
	///ID
	public int id;
	///種別
	public int kind;
	///発動条件1
	public int condition1;
	///発動条件値1
	public int conditionValue1;
	///発動条件2
	public int condition2;
	///発動条件値2
	public int conditionValue2;
	///対象天候
	public int target;
	///効果
	public int effectValue;
}
