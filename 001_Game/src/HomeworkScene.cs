/*
 * Task menu scene that fetches the player's task list and fills the normal, event and history
 * dialogs. LoadAssets selects the normal tab and starts the request coroutine. That coroutine
 * waits for the connection, passes any error to BaseSystem's exception handling, and otherwise
 * hands each list to its dialog, waiting two frames between steps. Navigation methods set
 * mIsSceneChange so that Update hides the scroll arrows of the normal and event dialogs during the
 * transition. Escape goes home unless a MessageBox child is open or the scene is not in front.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Base.Ui;
using UnityEngine;
using UnityEngine.UI;
using Present.UI;
using Homework;
using Game.Core.Net;
using Game.Sound;

public class HomeworkScene : BaseMenuScene, IEscapeHandler {
	[SerializeField]
	private Button normalButton;
	[SerializeField]
	private Tab tab;
	[SerializeField]
	private GameObject window;

	[SerializeField]
	private HomeworkDialog normalDialog;

	[SerializeField]
	private HomeworkDialog eventDialog;

	[SerializeField]
	private HistoryDialog historyDialog;

	/// <summary>
	/// Set in the constructor, so GetInstance returns the most recently constructed scene.
	/// </summary>
	private static HomeworkScene instance = null;

	public bool IsInFirst {
		get {
			return mbInFirst;
		}
	}
	/// <summary>
	/// IsInFirst is true while LoadAssets makes the first tab selection and starts the request. It
	/// turns false as soon as the coroutine reaches its first yield, not when the request finishes.
	/// </summary>
	private bool mbInFirst = true;

	public HomeworkScene (){
		instance = this;
	}

	public static HomeworkScene GetInstance(){
		return instance;
	}

	/// <summary>
	/// Once set to true, this flag is never reset by this class.
	/// </summary>
	private bool mIsSceneChange = false;
	public bool isOpenDialogs ()
	{
		//Home画面の確認がついているかをチェック
		MessageBox[] mb = this.GetComponentsInChildren<MessageBox>();

		// Any MessageBox anywhere under this scene counts as an open dialog.
		if (mb.Length > 0) {
			return true;
		}
		return false;
	}

	public override void OnShow()
	{
		StartCoroutine (Analytics.TrackEvent (Analytics.MISSION, "1", 1));
		base.OnShow();
	}

	// メニューがアクティブになった時
	public override void OnActivate() {
		base.OnActivate();
		
		// ヘルプ表示
		Tutorial.HelpScreen.Instance.Open(Tutorial.HelpScreen.Timing.Task, null, true);

		// ティッカーメッセージ
		TickerController.SetTickerMessage(TickerMaster.SCREEN_HOMEWORK, 0, 0);
	}

	public override IEnumerator LoadAssets() {

		yield return base.LoadAssets();
		
		mbInFirst = true;

		// 最初にタブ処理を通す
		tab.OnClick(this.normalButton);

		// 課題情報を取得する為の通信開始
		RequestHomeworkListStart();
		mbInFirst = false;
	}

	public void OnClickRaceMenu() {
		mIsSceneChange = true;
		ChangeScene("RaceMenu",false,false);
	}

	public bool OnEscape() {
		//Home画面の確認がついているかをチェック
		MessageBox[] mb = this.GetComponentsInChildren<MessageBox>();
		
		if (mb.Length > 0) {
			// An open MessageBox blocks home navigation on escape.
			return false;
		}


		if (!IsActiveAndFront()) {
			return false;
		}

		CommonMenuScene.GetInstance().OnClickHome();
		return true;
	}

	public void Update(){

		if (normalDialog.gameObject.GetActive ()) {
			if (!mIsSceneChange) {
				normalDialog.setArrowVisible (true);
			} else {
				normalDialog.setArrowVisible (false);
			}
		} else {
			normalDialog.setArrowVisible(false);
		}

		if (eventDialog.gameObject.GetActive()) {
			if (!mIsSceneChange) {
				eventDialog.setArrowVisible (true);
			} else {
				eventDialog.setArrowVisible (false);
			}
		} else {
			eventDialog.setArrowVisible(false);
		}

		if (historyDialog.gameObject.GetActive ()) {
			historyDialog.setArrowVisible (true);
		} else {
			historyDialog.setArrowVisible(false);
		}
	}

	/// <summary>
	/// Requests the homework list start.
	/// </summary>

	public void RequestHomeworkListStart(){
		StartCoroutine(RequestHomeworkList());	
	}

	/// <summary>
	/// Requests the homework list.
	/// </summary>
	/// <returns>The homework list.</returns>
	private IEnumerator RequestHomeworkList(){

		MissionConnection con = new MissionConnection();

		con.Connect(true);
		while (!con.isDone) {
			yield return null;
		}
		MissionResponse response = con.GetResponse();

		// A connection error is recorded only when no exception is already pending, so an earlier
		// exception is kept.
		if (!string.IsNullOrEmpty (con.error) && BaseSystem.GetException () == null) {
			BaseSystem.SetException (new Exception (con.error));
		}

		if (BaseSystem.GetException () != null) {
			BaseSystem.HandlingException ();
			yield break;
		}

		MissionResponse.MemberMissons missionDatas = response.member_missions;

		// The strings "0" and "1" tell the dialogs apart as the normal list and the event list.
		normalDialog.setParam (missionDatas.normal,response.items,response.characters,"0");
		// Two frame waits after each dialog spread the setup over several frames.
		yield return null;
		yield return null;

		eventDialog.setParam (missionDatas.@event,response.items,response.characters,"1");
		yield return null;
		yield return null;

		historyDialog.SetHistoryInfo(missionDatas.taked,response.items,response.characters);
		yield return null;
		yield return null;
	}

	public void changeFarm(){
		mIsSceneChange = true;
		ChangeScene(Game.Constants.SCENE_FARM,true,false);
	}

	public void changeScene(string name){
		mIsSceneChange = true;
		ChangeScene (name, true, false);
	}

	public void backScene(){
		mIsSceneChange = true;
		GoBackScene (false);
	}

	public IEnumerator changeMenu() {

		ButtonAnimationController button = window.gameObject.GetComponent<ButtonAnimationController> ();
		if (button != null) {
			// Waits for the window's button animation, when that component exists, before opening
			// the web view.
			yield return button.Inactive();
		}
		OpenScene(Game.Constants.SCENE_WEB_VIEW, 2, false);
	}
}
