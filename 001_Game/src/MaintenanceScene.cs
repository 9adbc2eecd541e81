/*
 * Shows the maintenance notice page in a native web view placed over a dialog. OnEnable loads the
 * page and sets a callback that opens external links or routes custom link schemes to game scenes.
 * LateUpdate shows the web view only while the dialog is fully opaque and realigns it each frame.
 * Close hides it and reboots the game.
 */
using UnityEngine;
using UnityEngine.UI;
using Game;
using Game.Core.Data;
using Game.Core.Net;
using Game.Sound;
using Game.Core.Ui;
using LoginBonus;

[RequireComponent(typeof(WebView.WebViewUtility))]
public class MaintenanceScene : BaseGameScene {

	[SerializeField] private CanvasScaler canvasScaler;
	[SerializeField] private RectTransform window;
	[SerializeField] private Common.WebViewController webViewController;
	[SerializeField] private CanvasGroup dialog;
	[SerializeField] private AudioClip popupSound;

	/// <summary>
	/// Offset passed to SetMargins together with the window size and dialog position to place the
	/// web view.
	/// </summary>
	private Vector2 origin = new Vector2(0f, 72f);
	private WebView.WebViewUtility webViewUtility;
	/// <summary>
	/// Set on close so LateUpdate stops making the web view visible again.
	/// </summary>
	private bool isClose;

	void Start () {
	}

	public override void OnActivate()
	{
		base.OnActivate();
		Tutorial.TutorialScreen.Instance.SetBlock(false);
		SoundManager.PlaySe(popupSound, false);
	}

	void Awake()
	{
		webViewUtility = GetComponent<WebView.WebViewUtility>();
	}

	void OnEnable()
	{
		SystemView.SetActiveLoading(false);
		WebViewData data = UserData.GetWebViewData();
		webViewUtility.SetMargins(webViewController, canvasScaler, origin, window.sizeDelta, dialog.transform.localPosition);
		// The storage URL is built from the maintenance path held in the user's web view data.
		webViewUtility.LoadURL(webViewController, ServerSettings.GetStorageUrl(data.urlMaintenance));
		webViewController.SetCallback((string cb) => {
			// WebViewから届くURLスキーマの解析処理
			if (cb.StartsWith("http://") ||
				cb.StartsWith("https://")) {
				Application.OpenURL(cb);
			} else if (cb.StartsWith("link_news?")) {
				// Skips the 10 characters of "link_news?" to get the category key. The category
				// URL is loaded with the current server time appended as ref.
				string noticeKey = cb.Substring(10);
				webViewController.LoadURL(UserData.GetWebViewData().categorys[noticeKey] + "?ref=" + ServerDateTime.Now.ToString("yyyyMMddHHmmss"));
			} else if (cb.StartsWith("link_event")) {
				// Each in-game link hides the web view before changing scene, so it does not stay
				// on screen over the next one.
				webViewController.SetVisibility(false);
				ChangeScene(Constants.SCENE_EVENT_MENU);
			} else if (cb.StartsWith("link_quest")) {
				webViewController.SetVisibility(false);
				ChangeScene(Constants.SCENE_QUEST, true);
			} else if (cb.StartsWith("link_arena")) {
				webViewController.SetVisibility(false);
				// Players at step 30 or above go to the arena; others go to the race menu.
				ChangeScene(UserData.GetPlayerData().step >= 30 ? Constants.SCENE_ARENA : Constants.SCENE_RACE_MENU);
			} else if (cb.StartsWith("link_gacha")) {
				webViewController.SetVisibility(false);
				ChangeScene("Gacha");
			} else if (cb.StartsWith("link_farm")) {
				webViewController.SetVisibility(false);
				ChangeScene("Farm");
			} else if (cb.StartsWith("link_friend")) {
				webViewController.SetVisibility(false);
				ChangeScene("Friend");
			} else if (cb.StartsWith("link_present")) {
				webViewController.SetVisibility(false);
				OpenScene(Constants.SCENE_PRESENT, 2);
			} else if (cb.StartsWith("link_shop")) {
				webViewController.SetVisibility(false);
				ChangeScene("Shop");
			} else if (cb.StartsWith("link_mission")) {
				webViewController.SetVisibility(false);
				OpenScene("Homework", 2);
			}
		});
	}

	void OnDisable()
	{
		webViewController.SetVisibility(false);
		// Clears the callback so no links are routed while the scene is disabled.
		webViewController.SetCallback(null);
	}

	public void OnClickClose()
	{
		webViewController.SetVisibility(false);
		BaseGameScene.Reboot();
		isClose = true;
	}

	void LateUpdate()
	{
		if (isClose) return;

		// Hidden while the dialog is fading; for example, at alpha 0.8 the web view stays
		// invisible.
		bool visibility = dialog.alpha >= 1f ? true : false;
		webViewController.SetVisibility(visibility);
		if (visibility) {
			// Margins are recomputed every visible frame, so the web view follows the dialog if it
			// moves.
			webViewUtility.SetMargins(webViewController, canvasScaler, origin, window.sizeDelta, dialog.transform.localPosition);
		}
	}

}
