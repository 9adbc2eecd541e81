/*
 * Runs the debug overlay scene. Race code reaches it through a static instance and static methods
 * to open the settings, receipt and permission panels. OpenSetting pauses time with timeScale 0
 * and remembers the calling RaceScene. BackToRace, GotoCharacterSelect and GotoHome set timeScale
 * back to 1 and hide the settings panel, and the last two also change scene. Start shows the info
 * button according to enabledDebugButton, which the boot screen's toggle sets.
 */
using UnityEngine;
using UnityEngine.UI;
using System;


public class DebugScene : BaseGameScene
{
	/// <summary>
	/// デバッグボタンを有効にするか（プレイヤーデータ保存で利用する）
	/// </summary>
	[NonSerialized]
	public static bool enabledDebugButton = true;

	/// <summary>
	/// メンテナンス状態にするかどうか
	/// </summary>
	[NonSerialized]
	public static bool enabledMaintenance;


	[SerializeField]
	private DebugSetting debugSetting;

	[SerializeField]
	private DebugReceipt debugReceipt;

	[SerializeField]
	private DebugInfoButton debugInfoButton;

	[SerializeField]
	private DebugPermission debugPermission;

	// シングルトン
	private static DebugScene instance;

	// シーンからの参照
	private RaceScene raceScene;


	/// <summary>
	/// The instance is set in the constructor, so the most recently constructed DebugScene is the
	/// one the static methods use. Those methods need an instance to exist.
	/// </summary>
	public DebugScene()
	{
		instance = this;
	}


	// Use this for initialization
	void Start ()
	{
		debugInfoButton.gameObject.SetActive(enabledDebugButton);

		this.SetActiveSetting(false);
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}


	//==================================================
	//==================================================

	public void ChangeScene( string sceneName )
	{
		// Calls the base ChangeScene with both flags false, unlike the RaceScene call in GotoHome,
		// which passes true.
		base.ChangeScene(sceneName, false, false);
	}

	//==================================================
	// static
	//==================================================

	public static DebugScene GetInstance()
	{
		return instance;
	}

	/// <summary>
	/// レース画面に戻す
	/// </summary>
	public static void BackToRace()
	{
		Time.timeScale = 1f;

		DebugScene.GetInstance().SetActiveSetting(false);
	}

	/// <summary>
	/// キャラクター選択まで戻す
	/// </summary>
	public static void GotoCharacterSelect()
	{
		Time.timeScale = 1f;

		DebugScene.GetInstance().SetActiveSetting(false);

		(DebugScene.GetInstance()).ChangeScene("Race");
	}

	/// <summary>
	/// HOMEまで戻す
	/// </summary>
	public static void GotoHome()
	{
		// マルチを解除
		RaceScene.GetGameController().multiRaceManager.Disconnect();

		// The multiplayer disconnect runs before time is restored and the panel is hidden.
		Time.timeScale = 1f;

		DebugScene.GetInstance().SetActiveSetting(false);

		// オンライン
		if( DebugScene.GetInstance().raceScene != null )
		{
			// The scene changes only if OpenSetting stored a RaceScene; otherwise GotoHome just
			// closes the panel. The stored RaceScene performs the change, not this scene.
			DebugScene.GetInstance().raceScene.ChangeScene(Game.Constants.SCENE_HOME, true, false);
		}
	}


	/// <summary>
	/// デバッグ表示切り替え
	/// </summary>
	public void SetActiveSetting( bool b )
	{
		this.debugSetting.gameObject.SetActive(b);
	}

	/// <summary>
	/// デバッグ画面を開く
	/// </summary>
	public static void OpenSetting( RaceScene raceScene )
	{
		// A timeScale of 0 freezes anything driven by scaled time while the panel is open. Every
		// exit method sets it back to 1.
		Time.timeScale = 0f;

		// 表示
		DebugScene.GetInstance().SetActiveSetting(true);
		
		DebugScene.GetInstance().raceScene = raceScene;
	}

	public static void OpenReceipt()
	{
		DebugScene.instance.debugReceipt.Open();
	}

	public static void OpenPermission()
	{
		DebugScene.instance.debugPermission.Open();
	}

}
