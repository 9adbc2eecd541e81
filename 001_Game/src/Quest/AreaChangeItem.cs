/*
 * Holds a one-shot click callback. SetItem stores an action, and OnClick, wired in the editor,
 * runs it once and clears it, so later clicks do nothing until SetItem is called again.
 */
using UnityEngine;
using System;

using Game.Core.Net;


namespace Quest
{
	/// <summary>
	/// エリア解放演出で使われるアイテムを格納するクラス
	/// クリックした時のみReisterAction（保存しておいたデリゲートメソッド）
	/// を呼び出すように制御する
	/// </summary>
	public class AreaChangeItem:MonoBehaviour
	{
		private Action clickAction;

		//以下このクラス内での操作はデリゲートを登録してからでないと
		//クリック動作の制御に支障をきたす
		//クリックしたらデリゲートを呼びたい
		//OnClickはUnity編集機で紐づける必要あり。
		//onClickから呼び出すメソッドにデリゲートを渡してもらえるとOK
		public void SetItem(Action clickAction){
			this.clickAction = clickAction;
		}

		public void OnClick(){
			if( clickAction != null ){
				clickAction();
				clickAction = null;
			}
		}

	}
}
