/*
 * Handles the icon buttons of the main menu screen. Most icons open a scene through MenuScene.
 * Help first reports a button push to the server and opens the help web view only after success.
 * The "other" icon switches MenuScene to its sub screen, and the title icon asks for confirmation
 * before returning to the title.
 */
using UnityEngine;
using UnityEngine.UI;
using Game;
using Game.Core.Data;
using Game.Core.Net;
using Game.Sound;

public class MenuMain : MonoBehaviour {

	[SerializeField] private MenuScene menuScene;
	[SerializeField] private YesNoDialog dialog;
	[SerializeField] private TitleBarAnimationController titleBar;
	/// <summary>
	/// Button id sent with the push report before help opens.
	/// </summary>
	[SerializeField] private string tutorialButtonId = "100003";

	#region event
	void OnEnable()
	{
		titleBar.SetTitleAnimState(true);
	}
	void OnDisable()
	{
		titleBar.Inactive();
	}
	#endregion

	public void OnClickIcon (int index) {
		if (index == 0) OpenScene(Constants.SCENE_ITEM);
		if (index == 1) OpenScene(Constants.SCENE_PROFILE);
		// リプレイ
		if (index == 2) OpenScene(Constants.SCENE_REPLAY);
		// ログボ
		if (index == 3) OpenScene(Constants.SCENE_LOGIN_BONUS);
		// ヘルプ
		if (index == 4) { 
			// The help page opens inside the success callback, so a failed connection leaves the
			// menu as it is.
			StartCoroutine( menuScene.ConnectButtonPush( tutorialButtonId,
				()=> {
					// Cleared before opening the web view, with title and URL set on the shared
					// web view data.
					UserData.GetPlayerData().prevMainMenu = false;
					WebViewData data = UserData.GetWebViewData();
					data.title = WebViewData.Title.Help;
					data.url = data.urlHelp;
					OpenScene(Constants.SCENE_WEB_VIEW);	
				}
			) ); 
		}
		// その他
		if (index == 5) menuScene.SetScreenMode(false, true);
		if (index == 6) OpenScene(Constants.SCENE_VARIOUS_INFORMATION);
		if (index == 7) dialog.Open(OnClickDialogButton);
	}

	// [ 戻る ] ボタンの押下時に使用される
	private void OnClickDialogButton(int index) {
		// Index 1 is the confirming choice; any other index closes with no action.
		if (index == 1) {
			CommonMenuScene.GetInstance().isReturnTitle = true;
			menuScene.ChangeScene(Constants.SCENE_TITLE, true);
			// Fades the BGM out over one second while the title scene loads.
			Game.Sound.SoundPlayer.playBgmFadOut(1f);
		}
	}

	private void OpenScene(string sceneName) {
		menuScene.OpenScene(sceneName, 2);
	}

}
