/*
 * Hosts a web page inside a menu dialog and turns the page's callback strings into in-game
 * actions. OnEnable styles the backing window from UserData's web view data, sizes the web view to
 * the dialog, loads the page and installs the callback, and OnDisable removes those hooks again.
 * LateUpdate shows the web view only while the dialog is fully faded in and in front. Every route
 * out of the scene hides the view first, because it is drawn over the rest of the UI.
 */
using Base.Ui;
using Common;
using Game.Core.Net;
using UnityEngine;
using UnityEngine.UI;
using WebView;

[RequireComponent(typeof(WebViewUtility))]
public class InformationWebViewScene : BaseMenuScene, IEscapeHandler
{
    [SerializeField]
    private CanvasScaler canvasScaler;

    [SerializeField]
    private RectTransform window;

    /// <summary>
    /// WebView のマージンの計算に使用（左下の座標）
    /// </summary>
    [SerializeField]
    private Vector2 origin = new Vector2(0, -61);

    [SerializeField]
    private WebViewController webViewController;

    [SerializeField]
    private CanvasGroup dialog;

    private WebViewUtility webViewUtility;

    /// <summary>
    /// This prefix marks a callback that carries deep-link parameters, and its length is used to
    /// cut it off before parsing.
    /// </summary>
    private static readonly string DEEP_LINK_TAG = "deep_link=";

    public override void OnActivate()
    {
        base.OnActivate();

        Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_POPUP01);

        TickerController.SetTickerMessage(TickerMaster.SCREEN_INFO, 0, 0);

        CommonMenuScene.GetInstance().SetMaskActive(dialog.transform.parent);
    }

    public override void OnDeactivate()
    {
        base.OnDeactivate();

        // The view is hidden here as well as in OnDisable, so it is gone as soon as the scene is
        // deactivated.
        this.webViewController.SetVisibility(false);

        CommonMenuScene.GetInstance().SetMaskInactive();
    }

    public void OnClickBack()
    {
        this.webViewController.SetVisibility(false);

        this.GoBackScene(false);
    }

    /// <summary>
    /// When the scene is not active and in front, this returns false without acting and leaves the
    /// key unhandled. Otherwise it behaves like the back button.
    /// </summary>
    public bool OnEscape()
    {
        if (!this.IsActiveAndFront())
        {
            return false;
        }

        this.OnClickBack();

        return true;
    }

    void Awake()
    {
        this.webViewUtility = GetComponent<WebViewUtility>();
    }

    void OnEnable()
    {
        var commonMenuScene = CommonMenuScene.GetInstance();

        // These common menu buttons lead away from this scene, so each click hides the web view
        // first. OnDisable clears the three hooks again.
        commonMenuScene.ClickDiamondShopEvent = this.SetInvisibility;
        commonMenuScene.ClickDepartEvent = this.SetInvisibility;
        commonMenuScene.ClickHomeEvent = this.SetInvisibility;

        var webViewData = UserData.GetWebViewData();

        // A background color with alpha above zero means a backing window was asked for in that
        // color, and alpha zero hides the window.
        bool windowActive = webViewData.bgColor.a > 0;

        if (windowActive)
        {
            this.window.GetComponent<Image>().color = webViewData.bgColor;
        }

        this.window.gameObject.SetActive(windowActive);

        // The color is reset to transparent after use, so a later open that sets no color gets no
        // window.
        webViewData.bgColor = Color.clear;

        // The margins are derived from the canvas scaler, origin, the window size and the dialog's
        // local position. LateUpdate repeats the same call while the dialog moves.
        this.webViewUtility.SetMargins(
            this.webViewController,
            this.canvasScaler,
            this.origin,
            this.window.sizeDelta,
            this.dialog.transform.localPosition);

        // The stored url is resolved through the server's storage URL before loading.
        this.webViewUtility.LoadURL(this.webViewController, ServerSettings.GetStorageUrl(UserData.GetWebViewData().url));

        this.webViewController.SetCallback(cb =>
        {
            // Callbacks are dropped while the UI is locked, so a tap during a transition starts
            // nothing.
            if (UiLocker.IsLocked()) { return; }

            // Full web addresses open in the external browser instead of inside the view.
            if (cb.StartsWith("http://") || cb.StartsWith("https://"))
            {
                Application.OpenURL(cb);
                return;
            }

            if (cb.StartsWith("link_news?"))
            {
                // 10 is the length of "link_news?", so "link_news?event" gives the category key
                // "event". The page for that key is reloaded with a "?ref=" query holding the
                // current server time as 14 digits (yyyyMMddHHmmss), which makes each request URL
                // differ.
                string category = cb.Substring(10);

                this.webViewController.LoadURL(
                    UserData.GetWebViewData().categorys[category]
                    + "?ref="
                    + ServerDateTime.Now.ToString("yyyyMMddHHmmss"));

                return;
            }

            if (cb.StartsWith("link_event"))
            {
                // Each scene link hides the web view before leaving. The checks are prefix matches
                // tried in order, and a string that matches none of them is ignored.
                this.webViewController.SetVisibility(false);

                this.ChangeScene(Game.Constants.SCENE_EVENT_MENU);
                return;
            }

            if (cb.StartsWith("link_quest"))
            {
                this.webViewController.SetVisibility(false);

                this.ChangeScene(Game.Constants.SCENE_QUEST, true);
                return;
            }

            if (cb.StartsWith("link_arena"))
            {
                this.webViewController.SetVisibility(false);

                // Players at step 30 or above go to the arena and others go to the race menu, so
                // step 29 opens the race menu.
                bool race30 = UserData.GetPlayerData().step >= 30;
                string sceneName = race30 ? Game.Constants.SCENE_ARENA : Game.Constants.SCENE_RACE_MENU;

                this.ChangeScene(sceneName);
                return;
            }

            if (cb.StartsWith("link_gacha"))
            {
                this.webViewController.SetVisibility(false);

                this.ChangeScene("Gacha");
                return;
            }

            if (cb.StartsWith("link_farm"))
            {
                this.webViewController.SetVisibility(false);

                this.ChangeScene("Farm");
                return;
            }

            if (cb.StartsWith("link_friend"))
            {
                this.webViewController.SetVisibility(false);

                this.ChangeScene("Friend");
                return;
            }

            if (cb.StartsWith("link_present"))
            {
                this.webViewController.SetVisibility(false);

                this.OpenScene(Game.Constants.SCENE_PRESENT);
                return;
            }

            if (cb.StartsWith("link_shop"))
            {
                this.webViewController.SetVisibility(false);

                this.ChangeScene("Shop");
                return;
            }

            if (cb.StartsWith("link_mission"))
            {
                this.webViewController.SetVisibility(false);

                this.OpenScene("Homework");
                return;
            }

            if (cb.StartsWith(DEEP_LINK_TAG))
            {
                OpenDeepLink(cb.Substring(DEEP_LINK_TAG.Length));
                return;
            }
        });
    }

    void OnDisable()
    {
        var commonMenuScene = CommonMenuScene.GetInstance();

        // These are cleared so that clicks made after this scene is gone do not call into it.
        commonMenuScene.ClickDiamondShopEvent = null;
        commonMenuScene.ClickDepartEvent = null;
        commonMenuScene.ClickHomeEvent = null;

        this.webViewController.SetVisibility(false);
        // Removing the callback means page events that arrive after disable reach no handler.
        this.webViewController.SetCallback(null);
    }

    void LateUpdate()
    {
        // The view shows only when the dialog is fully opaque and this scene is in front. It stays
        // hidden during the fade-in and while another scene covers it.
        var isFront = this.dialog.alpha >= 1.0f && this.IsFront();

        this.webViewController.SetVisibility(isFront);

        if (isFront)
        {
            // WebView はカメラより前に表示されるので、
            // オーバーレイ扱いにして全体を隠している。
            // アニメーションの途中でも隠さないように毎フレーム設定している。

            this.webViewUtility.SetMargins(
                this.webViewController,
                this.canvasScaler,
                this.origin,
                this.window.sizeDelta,
                this.dialog.transform.localPosition);
        }
    }

    private void SetInvisibility()
    {
        this.webViewController.SetVisibility(false);
    }

    /// <summary>
    /// Splits a comma list. "a,b" opens with a null short name and "a,b,c" passes c as the short
    /// name. Parts after the third are ignored, and fewer than two parts open nothing.
    /// </summary>
    void OpenDeepLink(string param)
    {
        string[] paramTable = param.Split(',');

        if (paramTable.Length < 2)
        {
            return;
        }

        string shortName = null;

        if (paramTable.Length > 2)
        {
            shortName = paramTable[2];
        }

        DeepLinkPlugin.Open(paramTable[0], paramTable[1], shortName);
    }
}
