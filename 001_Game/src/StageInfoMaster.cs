using UnityEngine;

/// <summary>
/// ステージ情報
/// </summary>
public class StageInfoMaster {
	
	/// <summary>
	/// ステージID
	/// </summary>
	public int stageId;

	/// <summary>
	/// 全長
	/// </summary>
	public int length;
	
	/// <summary>
	/// ボス出現位置
	/// </summary>
	public int bossStart;
	
	/// <summary>
	/// ゴール位置
	/// </summary>
	public int bossEnd;
}
