using UnityEngine;
using Base.Util;

/// <summary>
/// 車線情報
/// </summary>
public class StageLaneMaster
{
	/// <summary>
	/// 車線ID
	/// </summary>
	public int laneId;

	/// <summary>
	/// 車線数
	/// </summary>
	public int laneNum;

	/// <summary>
	/// 開始位置
	/// </summary>
	public int startPosition;

	/// <summary>
	/// 終了位置
	/// </summary>
	public int endPosition;

	/// <summary>
	/// StageLaneMasterクラス
	/// </summary>
	public StageLaneMaster() {}

	/// <summary>
	/// StageLaneMasterクラス
	/// </summary>
	public StageLaneMaster( Game.Core.Net.QuestStartResponse.StageLaneData data )
	{
		// 0始まりにする
		laneId = StringUtil.ToInt( data.lane_id ) - 1;
		// The lane id above is shifted to start at 0, so a server lane_id of 1 becomes 0 and a
		// missing value becomes -1.
		laneNum = StringUtil.ToInt( data.num );
		startPosition = StringUtil.ToInt( data.start_position );
		endPosition = StringUtil.ToInt( data.end_position );
	}
}
