/*
 * Menu scene that shows a web page in a native WebViewController over a dialog, using the URL and
 * title from UserData.GetWebViewData. OnEnable reads that data, sizes the view with WebViewUtility
 * and starts the load. LateUpdate keeps the view hidden unless the dialog is fully shown and in
 * front, and refits it each frame it is shown. While enabled it hooks the shared header events so
 * the view hides before another scene takes over, and OnDisable unhooks them.
 */
using Base.Ui;
using Common;
using Game.Core.Net;
using UnityEngine;
using UnityEngine.UI;
using WebView;

/// <summary>
/// Web表示シーン (Constants.SCENE_WEB_VIEW): ヘルプや特定商取引法などのページを UserData.GetWebViewData() の url と title で表示する
/// </summary>
[RequireComponent(typeof(WebViewUtility))]
public class WebViewScene : BaseMenuScene, IEscapeHandler
{
	/// <summary>
	/// Indexed by the Title value; index 0 stays empty, and the title text is hidden for None.
	/// </summary>
	private static readonly string[] TITLES = { "", "お知らせ", "利用規約", "権利表記", "クレジット", "ヘルプ" };

	[SerializeField] private CanvasScaler canvasScaler;
	[SerializeField] private RectTransform window;
	/// <summary>窓の中心の位置 (dialog からのずれ)</summary>
	[SerializeField] private Vector2 origin = new Vector2(0, -61);
	[SerializeField] private WebViewController webViewController;
	[SerializeField] private CanvasGroup dialog;
	[SerializeField] private Text titleText;

	private WebViewUtility webViewUtility;

	void Awake()
	{
		webViewUtility = GetComponent<WebViewUtility>();
	}

	public override void OnActivate()
	{
		base.OnActivate();
		Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_POPUP01);
		// The mask moves under the dialog's parent to cover the scenes behind this one.
		CommonMenuScene.GetInstance().SetMaskActive(dialog.transform.parent);
	}

	public override void OnDeactivate()
	{
		base.OnDeactivate();
		webViewController.SetVisibility(false);
		CommonMenuScene.GetInstance().SetMaskInactive();
	}

	void OnEnable()
	{
		// ヘッダ・フッタのボタンで他のシーンへ移る前に WebView を隠す
		var commonMenuScene = CommonMenuScene.GetInstance();
		commonMenuScene.ClickDiamondShopEvent = SetInvisibility;
		commonMenuScene.ClickDepartEvent = SetInvisibility;
		commonMenuScene.ClickHomeEvent = SetInvisibility;

		WebViewData data = UserData.GetWebViewData();
		titleText.text = TITLES[(int)data.title];
		titleText.gameObject.SetActive(data.title != WebViewData.Title.None);

		// 背景色は一度だけ使う (透明なら枠を出さない)
		bool windowActive = data.bgColor.a > 0;
		if (windowActive)
		{
			window.GetComponent<Image>().color = data.bgColor;
		}
		window.gameObject.SetActive(windowActive);
		// Cleared after use, so a later page with no colour set gets no frame.
		data.bgColor = Color.clear;

		// Margins are set before loading so the first page appears in the window's place.
		webViewUtility.SetMargins(webViewController, canvasScaler, origin, window.sizeDelta, dialog.transform.localPosition);
		webViewUtility.LoadURL(webViewController, ServerSettings.GetStorageUrl(data.url));

		// ページ内の外部リンクはブラウザで開く
		webViewController.SetCallback(cb =>
		{
			if (cb.StartsWith("http://") || cb.StartsWith("https://"))
			{
				Application.OpenURL(cb);
			}
		});
	}

	void OnDisable()
	{
		// The common menu scene may already be gone when this disables, hence the null check.
		var commonMenuScene = CommonMenuScene.GetInstance();
		if (commonMenuScene != null)
		{
			commonMenuScene.ClickDiamondShopEvent = null;
			commonMenuScene.ClickDepartEvent = null;
			commonMenuScene.ClickHomeEvent = null;
		}
		webViewController.SetVisibility(false);
		webViewController.SetCallback(null);
	}

	void LateUpdate()
	{
		// 開閉アニメーション中や他の画面が前にある間は隠す
		bool isFront = dialog.alpha >= 1.0f && IsFront();
		webViewController.SetVisibility(isFront);
		if (isFront)
		{
			// Refits on every frame the view is shown, since the dialog may move.
			webViewUtility.SetMargins(webViewController, canvasScaler, origin, window.sizeDelta, dialog.transform.localPosition);
		}
	}

	public void OnClickBack()
	{
		webViewController.SetVisibility(false);
		GoBackScene(false);
	}

	public bool OnEscape()
	{
		// Returning false leaves the back key unhandled while another screen is in front.
		if (!IsActiveAndFront())
		{
			return false;
		}
		OnClickBack();
		return true;
	}

	private void SetInvisibility()
	{
		webViewController.SetVisibility(false);
	}
}
