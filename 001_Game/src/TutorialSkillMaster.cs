using UnityEngine;
using Game.Core.Data;

/// <summary>
/// Serializable row type for the bundled tutorial skill table; it holds five effect slots, each
/// with a type and three values.
/// </summary>
[System.Serializable]
public class TutorialSkillMaster
{
	///ID
	public int id;
	///アニメーションID
	public int animationId;
	///エフェクトID1
	public int effectId1;
	///エフェクトID2
	public int effectId2;
	///エフェクトID3
	public int effectId3;
	///エフェクトID4
	public int effectId4;
	///エフェクトID5
	public int effectId5;
	///効果1種別
	public int effect1Type;
	///効果1値1
	public int effect1Value1;
	///効果1値2
	public int effect1Value2;
	///効果1値3
	public int effect1Value3;
	///効果2種別
	public int effect2Type;
	///効果2値1
	public int effect2Value1;
	///効果2値2
	public int effect2Value2;
	///効果2値3
	public int effect2Value3;
	///効果3種別
	public int effect3Type;
	///効果3値1
	public int effect3Value1;
	///効果3値2
	public int effect3Value2;
	///効果3値3
	public int effect3Value3;
	///効果4種別
	public int effect4Type;
	///効果4値1
	public int effect4Value1;
	///効果4値2
	public int effect4Value2;
	///効果4値3
	public int effect4Value3;
	///効果5種別
	public int effect5Type;
	///効果5値1
	public int effect5Value1;
	///効果5値2
	public int effect5Value2;
	///効果5値3
	public int effect5Value3;
	///対象1
	public int target1;
	///対象2
	public int target2;
	///待機
	public int waitTime;
	///SE1
	public string se1;
	///SE2
	public string se2;
	///SE3
	public string se3;
	///SE4
	public string se4;
	///SE5
	public string se5;
}
