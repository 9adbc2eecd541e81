/*
 * Shows a web page inside a dialog window and turns the page's callback strings into app actions.
 * OnEnable places the web view over the window and loads the URL from the user's web view data.
 * LateUpdate keeps the view hidden until the dialog is fully opaque and refits its margins every
 * frame. Closing, by button or Escape, hides the view, drops the callback and returns to the
 * previous scene.
 */
using Common;
using Game;
using Game.Core.Data;
using Game.Core.Net;
using UnityEngine;
using UnityEngine.UI;
using WebView;
using Base.Ui;

namespace TermsOfService
{
	[RequireComponent(typeof(WebViewUtility))]
	public class TermsOfServiceScene : BaseGameScene, IEscapeHandler
	{
		[SerializeField]
		private CanvasScaler canvasScaler;

		[SerializeField]
		private RectTransform window;

		[SerializeField]
		private AudioClip popupSound;

		[SerializeField]
		private WebViewController webViewController;

		[SerializeField]
		private CanvasGroup dialog;

		private WebViewUtility webViewUtility;

		private Vector2 origin = new Vector2(0f, 81f);

		public override void OnActivate()
		{
			base.OnActivate();
			SoundManager.PlaySe(this.popupSound, false);
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();
		}

		public void OnClickClose()
		{
			this.webViewController.SetVisibility(false);
			// Clearing the callback stops the page from triggering scene changes after the screen
			// closes.
			this.webViewController.SetCallback(null);
			base.GoBackScene(false);
		}

		public bool OnEscape()
		{
			this.OnClickClose();
			return true;
		}

		private void Awake()
		{
			this.webViewUtility = base.GetComponent<WebViewUtility>();
		}

		private void OnEnable()
		{
			this.window.GetComponent<Image>().color = Color.white;
			this.window.gameObject.SetActive(true);
			this.webViewUtility.SetMargins(this.webViewController, this.canvasScaler, this.origin, this.window.sizeDelta, this.dialog.transform.localPosition);
			this.webViewUtility.LoadURL(this.webViewController, ServerSettings.GetStorageUrl(UserData.GetWebViewData().url));
			this.webViewController.SetCallback(delegate(string cb)
			{
				// Full web links open outside the app. Each "link_" prefix below hides the web
				// view and changes or opens a scene, and any other string is ignored.
				if (cb.StartsWith("http://") || cb.StartsWith("https://"))
				{
					Application.OpenURL(cb);
					return;
				}
				if (cb.StartsWith("link_news?"))
				{
					// 10 is the length of "link_news?", so the category key is the text after the
					// question mark; the appended timestamp makes each loaded URL different.
					string key = cb.Substring(10);
					this.webViewController.LoadURL(UserData.GetWebViewData().categorys[key] + "?ref=" + ServerDateTime.Now.ToString("yyyyMMddHHmmss"));
					return;
				}
				if (cb.StartsWith("link_event"))
				{
					this.webViewController.SetVisibility(false);
					base.ChangeScene(Constants.SCENE_EVENT_MENU, false, false);
					return;
				}
				if (cb.StartsWith("link_quest"))
				{
					this.webViewController.SetVisibility(false);
					base.ChangeScene(Constants.SCENE_QUEST, true, false);
					return;
				}
				if (cb.StartsWith("link_arena"))
				{
					this.webViewController.SetVisibility(false);
					// The arena link goes to the race menu instead while the player's step is
					// below 30.
					base.ChangeScene((UserData.GetPlayerData().step < 30) ? Constants.SCENE_RACE_MENU : Constants.SCENE_ARENA, false, false);
					return;
				}
				if (cb.StartsWith("link_gacha"))
				{
					this.webViewController.SetVisibility(false);
					base.ChangeScene("Gacha", false, false);
					return;
				}
				if (cb.StartsWith("link_farm"))
				{
					this.webViewController.SetVisibility(false);
					base.ChangeScene("Farm", false, false);
					return;
				}
				if (cb.StartsWith("link_friend"))
				{
					this.webViewController.SetVisibility(false);
					base.ChangeScene("Friend", false, false);
					return;
				}
				if (cb.StartsWith("link_present"))
				{
					this.webViewController.SetVisibility(false);
					base.OpenScene(Constants.SCENE_PRESENT, 2, false);
					return;
				}
				if (cb.StartsWith("link_shop"))
				{
					this.webViewController.SetVisibility(false);
					base.ChangeScene("Shop", false, false);
					return;
				}
				if (!cb.StartsWith("link_mission"))
				{
					return;
				}
				this.webViewController.SetVisibility(false);
				base.OpenScene("Homework", 2, false);
			});
		}

		private void LateUpdate()
		{
			// Showing the web view only at full alpha keeps it hidden while the dialog fades in.
			// Refitting the margins each frame makes it follow the dialog as it moves.
			bool flag = this.dialog.alpha >= 1f;
			this.webViewController.SetVisibility(flag);
			if (flag)
			{
				this.webViewUtility.SetMargins(this.webViewController, this.canvasScaler, this.origin, this.window.sizeDelta, this.dialog.transform.localPosition);
			}
		}
	}
}
