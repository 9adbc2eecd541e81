using UnityEngine;
using Game.Core.Net;
using Base.Util;

/// <summary>
/// プレイヤーが所持しているアイテム情報
/// </summary>
public class ItemData
{
	/// <summary>
	/// マスターデータ
	/// </summary>
	public ItemMaster master;
	
	/// <summary>
	/// 数
	/// </summary>
	public int count;

	/// <summary>
	/// ItemDataクラス
	/// </summary>
	public ItemData() {}

	/// <summary>
	/// ItemDataクラス
	/// </summary>
	public ItemData( int id, int count )
	{
		// ItemMaster.Get decides what happens for an unknown id; count is stored without any
		// check.
		master = ItemMaster.Get( id );
		this.count = count;
	}

	/// <summary>
	/// ItemDataクラス
	/// </summary>
	public ItemData( MemberItemResponseData data )
	{
		SetResponseData( data );
	}

	/// <summary>
	/// レスポンス情報 を セットする
	/// </summary>
	public void SetResponseData( MemberItemResponseData data )
	{
		// Both values are parsed from strings, and master is looked up again on each call.
		int id = StringUtil.ToInt( data.item_id );
		master = ItemMaster.Get( id );
		count = StringUtil.ToInt( data.item_num );
	}
}
