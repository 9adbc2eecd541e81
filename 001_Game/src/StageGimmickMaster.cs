using UnityEngine;
using Base.Util;

/// <summary>
/// ギミック情報
/// </summary>
public class StageGimmickMaster
{
	/// <summary>
	/// 車線数
	/// </summary>
	public int laneNum;
	
	/// <summary>
	/// ギミックID
	/// </summary>
	public int gimmickId;
	
	/// <summary>
	/// 位置
	/// </summary>
	public int position;
	
	/// <summary>
	/// StageGimmickMasterクラス
	/// </summary>
	public StageGimmickMaster() {}

	/// <summary>
	/// StageGimmickMasterクラス
	/// </summary>
	public StageGimmickMaster( Game.Core.Net.QuestStartResponse.StageGimmickData data )
	{
		// The server field "num" goes into laneNum; position is parsed as an integer along the
		// course.
		gimmickId = StringUtil.ToInt( data.gimmick_id );
		laneNum = StringUtil.ToInt( data.num );
		position = StringUtil.ToInt( data.position );
	}
}
