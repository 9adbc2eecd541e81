using UnityEngine;
using Base.Util;

/// <summary>
/// トレジャー情報
/// </summary>
public class StageTreasureMaster
{
	/// <summary>
	/// 車線数
	/// </summary>
	public int laneNum;
	
	/// <summary>
	/// トレジャーID
	/// </summary>
	public int treasureId;
	
	/// <summary>
	/// 位置
	/// </summary>
	public int position;
	
	/// <summary>
	/// StageTreasureMasterクラス
	/// </summary>
	public StageTreasureMaster() {}

	/// <summary>
	/// StageTreasureMasterクラス
	/// </summary>
	public StageTreasureMaster( Game.Core.Net.QuestStartResponse.StageTreasureData data )
	{
		// Same parsing as the item and gimmick lane entries; the lane comes from the "num" field.
		treasureId = StringUtil.ToInt( data.treasure_id );
		laneNum = StringUtil.ToInt( data.num );
		position = StringUtil.ToInt( data.position );
	}
}
