using UnityEngine;
using Base.Util;

/// <summary>
/// アイテムレーン情報
/// </summary>
public class StageItemMaster
{
	/// <summary>
	/// 車線数
	/// </summary>
	public int laneNum;
	
	/// <summary>
	/// アイテムID
	/// </summary>
	public int itemId;
	
	/// <summary>
	/// 位置
	/// </summary>
	public int position;
	
	/// <summary>
	/// StageItemMasterクラス
	/// </summary>
	public StageItemMaster() {}

	/// <summary>
	/// StageItemMasterクラス
	/// </summary>
	public StageItemMaster( Game.Core.Net.QuestStartResponse.StageItemData data )
	{
		// Same layout as the gimmick and treasure entries: id, lane from "num", and position.
		itemId = StringUtil.ToInt( data.item_id );
		laneNum = StringUtil.ToInt( data.num );
		position = StringUtil.ToInt( data.position );
	}
}
