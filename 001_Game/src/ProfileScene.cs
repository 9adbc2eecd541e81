/*
 * Drives the profile scene. LoadAssets records the static instance and runs Setup under a loading
 * screen. Setup shows the follower panel when ProfileContext already holds a response and the
 * player's own panel otherwise. It then awaits the history and collection panels in turn, stops at
 * the first recorded exception, and finally scrolls to the top. Dispose clears the cached response
 * and the instance, so the next opening without a new response shows the player's own profile.
 * Every frame the up and down arrows follow the scroll position, and the top button eases the view
 * back while input is locked.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using System.Collections;
using System.Collections.Generic;

using Base.Ui;
using Base.Util;

using Ionic.Zip;
using Game.Core.Data;
using Game.Core.Net;
using Common.Ui;
using UnityEngine.UI;

public class ProfileScene : BaseGameScene, Base.Ui.IEscapeHandler
{    
    [SerializeField]
    private Profile.MyProfilePanel myProfilePanel;
    [SerializeField]
    private Profile.FollowerPanel followerPanel;
    [SerializeField]
    private Profile.HistoryPanel historyPanel;
    [SerializeField]
    private Profile.CollectionPanel collectionPanel;
    [SerializeField]
    private ScrollRect srollView;		//スクロールビュー
    [SerializeField]
    private GameObject upArrow;		//上矢印
    [SerializeField]
    private GameObject downArrow;	//下矢印
    [SerializeField]
    private GameObject bg;
    [SerializeField]
    private Image bgImage;
    [SerializeField]
    private Profile.DetailDialog collectionDetail;	//コレクション詳細ダイアログ
    [SerializeField]
    private Profile.ErrorDialog messageDialog;	//メッセージダイアログ
    [SerializeField]
    private Button returnButton;	//戻るボタン

    //一言のデフォメッセージ
    private static string defaultComment = "よろしくお願いします。";

    /// <summary>
    /// Set once in Start from the scroll view's height and used by UpdateArrows to find the bottom
    /// of the content.
    /// </summary>
    private float viewHeight; //スクロールビューの高さ

    /// <summary>
    /// Set in LoadAssets and cleared in Dispose, so getInstance returns null outside that window.
    /// </summary>
    private static ProfileScene instance;

    public static string getDefaultComment()
    {
        return defaultComment;
    }

    //オブジェクト有効化時の処理
    void OnEnable()
    {
        if (CommonMenuScene.GetInstance() != null)
        {
            // The ticker message is set only while the common menu scene exists.
            TickerController.SetTickerMessage(TickerMaster.SCREEN_PROFILE, 0, 0);
        }
    }

    void Start()
    {
        viewHeight = srollView.GetComponent<RectTransform>().sizeDelta.y;
        var sceneName = SceneManager.GetActiveScene().name;
        // The background is hidden only when the active scene is home and home is in HOME mode; in
        // every other case it is shown.
        var isHomeWhenHome = sceneName == Game.Constants.SCENE_HOME
            && HomeScene.GetCurrentMode() == HomeScene.Mode.HOME;
        bg.SetActive(!isHomeWhenHome);
    }

    // Update is called once per frame
    void Update()
    {
        UpdateArrows();
    }

    public override void OnShow()
    {
        // タグトレース:プロフィールシーンを開いたら
        StartCoroutine(Analytics.TrackEvent(Analytics.PROFILE, "1", 1));

        base.OnShow();
    }

    public override IEnumerator LoadAssets()
    {
        using (LoadingScreen.SetEnabled())
        {
            // Set before loading, so getInstance is non-null while Setup runs.
            instance = this;
            yield return base.LoadAssets();
            yield return Setup();
        }
    }

    /// <summary>
    /// 解放
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        //クリア
        ProfileContext.GetInstance().response = null;
        // Because the response was cleared above, the next Setup falls back to the own-profile
        // panel.
        instance = null;
    }

    /// <summary>
    /// セットアップ
    /// </summary>
    private IEnumerator Setup()
    {
        // Read before historyPanel.Setup, which stores a freshly fetched profile into the same
        // response; checking afterwards would always find one.
        bool fromFriend = ProfileContext.GetInstance().response != null;

        myProfilePanel.gameObject.SetActive(!fromFriend);
        followerPanel.gameObject.SetActive(fromFriend);

        if (!fromFriend)
        {
            myProfilePanel.Setup();
        }
        else
        {
            followerPanel.Setup();
        }

        // History and collection load one after the other. If either records a BaseSystem
        // exception, the rest is skipped, including the scroll reset.
        yield return historyPanel.Setup();
        if (BaseSystem.ExistsException())
        {
            yield break;
        }

        yield return collectionPanel.Setup();
        if (BaseSystem.ExistsException())
        {
            yield break;
        }

        SetTopPosition();
    }   

    /// <summary>
    /// 戻るボタンをタップしたときのメソッド
    /// </summary>
    public void OnClickBack()
    {
        GoBackScene(false);
    }

    private bool isOpen()
    {
        // These lookups skip inactive objects by default, so only active message boxes, error
        // dialogs or get effects count as open.
        var messageBoxes = GetComponentsInChildren<MessageBox>();
        var errorDialog = GetComponentInChildren<Profile.ErrorDialog>();
        var getEffect = GetComponentInChildren<Profile.GetEffect>();
        return (messageBoxes.Length > 0) || errorDialog != null || getEffect != null;
    }

    /// <summary>
    /// エスケープキーが押された並行動作
    /// </summary>
    public bool OnEscape()
    {
        // モーダルウィンドウが開いている時はダメ
        if (isOpen())
        {
            return false;
        }
        // 戻るボタンが有効でない場合はダメ
        if (!returnButton.gameObject.GetActive())
        {
            return false;
        }
        // フォーカスが外れている時はダメ
        if (!IsActiveAndFront())
        {
            return false;
        }
        // The scene goes back only when no modal is open, the return button is active and this
        // scene is in front. Returning false tells the caller the key was not handled.
        OnClickBack();
        return true;
    }

    /// <summary>
    /// 上矢印をタップ時にスクロールビューを一番上にするメソッド
    /// </summary>
    public void OnClickTop()
    {
        if (collectionPanel.IsOpenEffect())
        {
            return;
        }
        //スナップ
        StartCoroutine(Snap(0.0f));
    }

    /// <summary>
    /// スクロールビューの座標を指定した場所に移動させる
    /// </summary>
    /// <param name="y"></param>
    private void SetScrollPosition(float y)
    {
        var position = srollView.content.anchoredPosition;
        position.y = y;
        srollView.content.anchoredPosition = position;
    }

    /// <summary>
    /// スクロールビューを一番上に戻すメソッド
    /// </summary>
    public void SetTopPosition()
    {
        SetScrollPosition(0.0f);
    }

    /// <summary>
    /// スクロールビューを指定した位置まで滑らかに移動させる
    /// </summary>
    /// <param name="targetY"></param>
    /// <returns></returns>
    private IEnumerator Snap(float targetY)
    {
        // 慣性移動だとスクロール位置の設定が効かない問題がある。
        // そのため慣性移動をしじしてからスクロール位置を設定する
        srollView.inertia = false;
        yield return null;

        using (new UiLocker())
        {
            // Progress t runs from 0 to just past 1 over time = 1 second of timeSinceLevelLoad.
            var lastTime = Time.timeSinceLevelLoad;
            var t = 0.0f;
            var time = 1.0f;
            var power = 5;
            var y0 = srollView.content.anchoredPosition.y;
            while (t <= 1.0f)
            {
                // Eases out with power 5: the factor 1 - |(t - 1)^5| is 0 at t = 0 and 1 at t = 1.
                // At t = 0.5 it is 1 - 0.03125 = 0.96875, so the view covers about 97% of the
                // distance in the first half.
                var y = y0 + (targetY - y0) * (1.0f - Mathf.Abs(Mathf.Pow(t - 1.0f, power)));
                SetScrollPosition(y);
                var now = Time.timeSinceLevelLoad;
                // t is updated after the position is set, so the first frame places the view at
                // y0.
                t = (now - lastTime) / time;
                yield return null;
            }
        }
        // The loop exits with t above 1, so the exact target is set here.
        SetScrollPosition(targetY);
        // 慣性移動を戻す
        srollView.inertia = true;
        yield return null;
    }

    /// <summary>
    /// スクロールビューの位置によって上下の矢印を表示するメソッド
    /// </summary>
    private void UpdateArrows()
    {
        var position = srollView.content.anchoredPosition;

        upArrow.SetActive(position.y > 0.0f);
        // For example, with a content height of 2000 and a view height of 800, the down arrow
        // stays visible until y reaches 1200.
        downArrow.SetActive(position.y < srollView.content.sizeDelta.y - viewHeight);
    }

    public static ProfileScene getInstance()
    {
        return ProfileScene.instance;
    }

    /// <summary>
    /// コレクションを武器取っているかを判定
    /// </summary>
    /// <returns></returns>
    public bool isGetCollection()
    {
        // Reads through the static instance, so it returns false whenever no profile scene is
        // loaded.
        if (instance == null)
        {
            return false;
        }

        return instance.collectionPanel.isGetCollection();
    }

    /// <summary>
    /// いずれかのダイアログが開いているかどうか
    /// </summary>
    /// <returns></returns>
    public bool isDialogs()
    {
        //コレクションダイアログ
        if (collectionDetail.gameObject.GetActive())
        {
            // Only the collection detail and message dialogs are checked, by whether their objects
            // are active.
            return true;
        }

        //メッセージダイアログ
        if (messageDialog.gameObject.GetActive())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 不正検知用：ダイアログを閉じる
    /// </summary>
    public void closeDialogs()
    {
        //コレクションダイアログ
        if (collectionDetail.gameObject.GetActive())
        {
            // Each dialog is closed through its own close handler, and only if it is active.
            collectionDetail.OnClickClose();
        }

        //メッセージダイアログ
        if (messageDialog.gameObject.GetActive())
        {
            messageDialog.OnClickClose();
        }
    }

    /// <summary>
    /// 戻るボタンを表示する
    /// </summary>
    public void VisibleReturnButton()
    {
        // Activates the return button, which OnEscape requires before it will go back.
        returnButton.gameObject.SetActive(true);
    }
}
