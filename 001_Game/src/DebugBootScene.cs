/*
 * Runs the debug boot screen, where the user picks one of five save slots, switches the debug
 * button on or off and sees a server type before the game starts. Start hides the loading overlay,
 * fills the server dropdown, then loads every slot to label it and selects the newest saved one.
 * Choosing a slot loads it and calls Refresh, which copies the debug-button flag and last server
 * type from SaveData.GetInstance() into the controls. OnClickStart saves the current SaveData and
 * moves to the version check scene, and OnClickDelete deletes save data and blanks the active
 * slot's label.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Base.Util;

using Game;
using Game.Core.Net;
using Game.Core.Ui;

public class DebugBootScene : BaseScene
{
	/// <summary>スロットの数</summary>
	private static readonly int SLOT_NUM = 5;

	[SerializeField]
	private Button deleteButton = null;

	[SerializeField]
	private Dropdown serverTypeDropdown = null;

	[SerializeField]
	private Toggle debugButtonToggle = null;

	[SerializeField]
	private List<Toggle> saveSlotToggleList = null;

	/// <summary>使用しているスロット</summary>
	private int activeSlot;


	// Use this for initialization
	private void Start()
	{
		// Turns the loading overlay off here; OnClickStart turns it back on just before the scene
		// change.
		SystemView.SetActiveLoading(false);

		// サーバー設定
		InitServerType();

		// セーブスロット
		InitSaveSlot();
	}
	
	// Update is called once per frame
	private void Update()
	{

	}

	//==================================================
	//==================================================

	public void OnClickStart()
	{
		// デバッグの設定を保存
		SaveData.GetInstance().Save();

		// ロードON
		SystemView.SetActiveLoading(true);

		// シーン遷移
		ChangeScene(Constants.SCENE_VERSION_CHECK, true, false);
	}

	/// <summary>
	/// AssetBundleを使用するシーンなら true
	/// </summary>
	public override bool IsAssetBundleScene( string sceneName )
	{
		// Hands the decision to BaseGameScene so this boot scene classifies scenes the same way
		// the game scenes do.
		return BaseGameScene.IsGameAssetBundleScene(sceneName);
	}

	/// <summary>
	/// サブシーンのリストを取得
	/// </summary>
	public override List<string> GetSubScenes( string sceneName )
	{
		return BaseGameScene.GetGameSubScenes(sceneName);
	}


	/// <summary>
	/// OnClick
	/// </summary>
	public void OnClickDelete()
	{
		// Delete takes no slot argument, so only the active slot's label is blanked afterwards,
		// and Refresh rereads the controls from SaveData.GetInstance().
		SaveData.Delete();

		// セーブスロットを更新
		SetEmptySlot();

		Refresh();
	}


	/// <summary>
	/// 最新データにリフレッシュ
	/// </summary>
	private void Refresh()
	{
		// デバッグボタン
		RefresDebugButton();
		
		// サーバー設定
		RefreshServerType();
	}

	/// <summary>
	/// デバッグボタン
	/// </summary>
	private void RefresDebugButton()
	{
		// Uses the field name enabledDebguButton as SaveData declares it; OnValueChangeButton
		// writes the same field.
		this.debugButtonToggle.isOn = SaveData.GetInstance().enabledDebguButton;
	}

	/// <summary>
	/// デバッグボタン
	/// </summary>
	public void OnValueChangeButton( bool b )
	{
		// Debug有効
		DebugScene.enabledDebugButton = b;

		// 有効無効の状態を保存
		SaveData.GetInstance().enabledDebguButton = b;
	}


	/// <summary>
	/// サーバータイプ初期化
	/// </summary>
	private void InitServerType()
	{
		// Clearing first stops repeated calls from stacking options. The order of the three
		// options must match the indices chosen in RefreshServerType.
		this.serverTypeDropdown.ClearOptions();
		this.serverTypeDropdown.options.Add(new Dropdown.OptionData("ステージング（stg）"));
		this.serverTypeDropdown.options.Add(new Dropdown.OptionData("検証（qa1）"));
		this.serverTypeDropdown.options.Add(new Dropdown.OptionData("開発（dev1）"));
	}

	/// <summary>
	/// サーバータイプ更新
	/// </summary>
	private void RefreshServerType()
	{
		// Maps the saved server type to a dropdown index: 1 gives 0, 3 gives 1 and 4 gives 2. Any
		// other value, such as 2 or 0, keeps the default index 0.
		int index = 0;

		// 最後のサーバータイプ
		int lastServerType = SaveData.GetInstance().lastServerType;

		if( lastServerType == 1 )
		{
			index = 0;
		}
		if( lastServerType == 3 )
		{
			index = 1;
		}
		if( lastServerType == 4 )
		{
			index = 2;
		}

		// インデックス反映
		this.serverTypeDropdown.value = index;
		// Redraws the dropdown caption after its value was set in code.
		this.serverTypeDropdown.RefreshShownValue();

		// サーバータイプ設定
		SetServerType(this.serverTypeDropdown.value);
	}

	/// <summary>
	/// サーバータイプを設定
	/// </summary>
	private void SetServerType( int index )
	{
		// * ここでセーブファイル上のサーバータイプを変えてはいけない。*
	}

	/// <summary>
	/// サーバータイプ変更
	/// </summary>
	public void OnValueChangedServerType( int index )
	{
		SetServerType(index);
	}


	//==================================================
	// セーブスロット
	//==================================================

	/// <summary>
	/// セーブスロット初期化
	/// </summary>
	private void InitSaveSlot()
	{
		// 一番新しいスロットを使う
		DateTime maxDateTime = DateTime.MinValue;

		// スロットの一覧をロード
		for( int i=0; i<SLOT_NUM; i++ )
		{
			// ロード
			var saveData = SaveData.Load(i);

			// A saveTime of 0 counts as a slot that was never saved. Its label falls back to the
			// empty placeholder.
			if( saveData.saveTime == 0 )
			{
				// 未セーブ
				SetSlotLabel(i);
			}
			else
			{
				// セーブデータ有り
				var serverName   = ServerSettings.GetServerName(saveData.lastServerType);
				// maxDateTime starts at DateTime.MinValue, so the first saved slot always wins at
				// first. The strict comparison keeps the lower index when two times are equal. If
				// no slot is saved, activeSlot keeps its default of 0.
				var saveDateTime = TimeUtil.GetDateTime(saveData.saveTime);

				// デバッグ画面用のラベル
				SetSlotLabel(
					i,
					string.Format("[{0}] {1}", serverName, saveDateTime.ToString("M/d H:mm"))
					);

				// 新しかったらセット
				if( saveDateTime > maxDateTime )
				{
					maxDateTime = saveDateTime;
					this.activeSlot = i;
				}
			}
		}

		// 有効にする
		this.saveSlotToggleList[this.activeSlot].isOn = true;

		// スロット１はすでにLoadされているので、UIの更新が必要
		// ほかのスロットはisOnで発火するので自動で更新される

		if( this.activeSlot == 0 )
		{
			// The loop's last Load call was for slot 4, so slot 0 is loaded again before Refresh
			// reads SaveData.GetInstance().
			SaveData.Load(this.activeSlot);

			// 最新のデータを反映
			Refresh();
		}
	}

	/// <summary>
	/// セーブスロット（トグルのイベント）
	/// </summary>
	public void OnValueChangedSlot( int index )
	{
		// Change events also arrive when a toggle turns off. Only the toggle turning on loads its
		// slot and becomes activeSlot.
		if( this.saveSlotToggleList[index].isOn == false )
		{
			return;
		}

		// セーブデータをロードする
		SaveData.Load(index);
		this.activeSlot = index;

		// 最新のデータを反映
		Refresh();
	}

	/// <summary>
	/// 現在選択中のスロットをクリア
	/// </summary>
	private void SetEmptySlot()
	{
		SetSlotLabel(this.activeSlot);
	}

	/// <summary>
	/// スロットラベルセット
	/// </summary>
	private void SetSlotLabel( int slot, string label=null )
	{
		// If the toggle has no child Text, the label is left as it is and nothing else happens.
		var text = this.saveSlotToggleList[slot].GetComponentInChildren<Text>();

		if( text == null )
		{
			return;
		}

		// A null or empty label both show the placeholder, so calling with only a slot blanks that
		// slot.
		if( string.IsNullOrEmpty(label) )
		{
			label = "--- 空 ---";
		}

		text.text = label;
	}
}
