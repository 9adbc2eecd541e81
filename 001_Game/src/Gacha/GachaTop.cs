/*
 * Drives the gacha top page. Init takes the gacha entries built by GachaScene and fills the
 * snapping scroll list with one node per entry. It also wires each entry's detail, information and
 * draw buttons back into this class and registers the pickup characters with the character
 * manager. Only the focused node is uncovered, and covering a node also locks horizontal
 * scrolling. The draw flow covers the focused node while a confirmation or request is pending, and
 * uncovers it when the player declines or the server refuses the draw. Draw, detail and news
 * requests are coroutines that poll a connection and then either change scene through the
 * onNextScene callback or open a dialog, reporting failures through BaseSystem; Init must run
 * before OnShow, which reads the button that Init records.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Base;
using Game.Core.Net;
using Base.Util;
using Game.Sound;
using EventMenu.UI;
using Tutorial;
using Game;
using Base.Ui;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


namespace Gacha
{
    /// <summary>
    /// ガシャトップページ
    /// </summary>
    public class GachaTop : MonoBehaviour, IEscapeHandler
    {
        [SerializeField]
        private ScrollRectSnap scrollRectSnap; // ガシャの写真一覧
        [SerializeField]
        private GachaExecutionConfirmation gachaExecutionConfirmation; // ガシャ実行時の確認
        [SerializeField]
        private GachaContents gachaContents; // ガシャ詳細
        [SerializeField]
        private ItemShortage itemShortage; // アイテム不足
        [SerializeField]
        private DiamondShortage diamondShortage; // ダイヤ不足
        [SerializeField]
        GameObject endPeriod; // ガシャ期間切れ
        [SerializeField]
        private GachaSenario gachaSenario; // チュートリアル
        [SerializeField]
        private AppReviewDialog appReviewDialog; // アプリレビュー促しダイアログ
        [SerializeField]
        private GachaScene gachaScene;
        [SerializeField]
        private CharacterManager characterManager;

        /// <summary>
        /// Gacha kind codes compared with the kind string sent by the server; GachaScene uses
        /// KIND_TIME to find entries whose end time is derived from the tutorial end time.
        /// </summary>
        public const string KIND_TIME = "1";
        public const string KIND_TUTORIAL = "2";
        public const string KIND_STEP_UP = "3";
        public const string KIND_NORMAL = "4";
        public const string KIND_ITEM = "5";

        public const string KIND_FIRST = "6";

        /// <summary>
        /// Scene-change callback supplied by GachaScene; every navigation in this class goes
        /// through it and is skipped when it is null.
        /// </summary>
        private System.Action<string> onNextScene;
        /// <summary>
        /// Nodes returned by the scroll list, in node order; Init uncovers node 0 first and the
        /// cover helpers below index into this array.
        /// </summary>
        private RectTransform[] gachaTopItems; // ガシャアイテム一覧
        /// <summary>
        /// Only assigned by StartLoadBundles and released by SetAssetDispose.
        /// </summary>
        private AssetLoader loader;

        /// <summary>
        /// Left draw button of node 0, recorded by Init; OnShow hands its parent to the tutorial
        /// scenario.
        /// </summary>
        private Image itemButton;

        private GachaTopItemInfo[] gachaTopItemInfos;

        /// <summary>
        /// Holds the node index recorded by OnClickExecutionButton. If every node is covered when a
        /// draw button is pressed, it keeps its previous value.
        /// </summary>
        private int activeCoverNumber; // カバーを外すときに今どのページか

        /// <summary>
        /// startIndex is the entry to show first. gachaTopItemInfos needs at least one entry,
        /// because node 0 is read unconditionally below.
        /// </summary>
        public void Init(int startIndex, GachaTopItemInfo[] gachaTopItemInfos, System.Action<string> onNextScene)
        {
            this.gachaTopItemInfos = gachaTopItemInfos;

            // When the object is already active, switching it off runs OnDisable, which deletes
            // the nodes of a previous Init and clears the character manager before the list is
            // rebuilt.
            gameObject.SetActive(false);
            gameObject.SetActive(true);
            // Every sub-dialog starts hidden, so a repeated Init never leaves an earlier popup on
            // screen.
            gachaContents.gameObject.SetActive(false);
            gachaExecutionConfirmation.gameObject.SetActive(false);
            endPeriod.SetActive(false);
            diamondShortage.gameObject.SetActive(false);
            itemShortage.gameObject.SetActive(false);
            appReviewDialog.gameObject.SetActive(false);

            this.onNextScene = onNextScene;

            // Route each entry's callbacks to this class. Slots in ExecutionButtonInfos can be
            // null because GachaScene skips some buttons, hence the check below.
            for (int i = 0; i < gachaTopItemInfos.Length; i++)
            {
                gachaTopItemInfos[i].OnClickGachaContents = OnClickGachaContents;
                gachaTopItemInfos[i].OnClickInfomation = OnClickInfomation;
                ExecutionButtonInfo[] executionButtonInfos = gachaTopItemInfos[i].ExecutionButtonInfos;
                for (int j = 0; j < executionButtonInfos.Length; j++)
                {
                    if (executionButtonInfos[j] != null)
                    {
                        executionButtonInfos[j].OnCkickButton = OnClickExecutionButton;
                    }
                }
            }

            //ピックアップガチャで最大のピックアップ排出数を調べる
            int pickUpMax = 0;
            for (int i = 0; i < gachaTopItemInfos.Length; i++)
            {
                if (gachaTopItemInfos[i].PickUpInfos != null)
                {
                    if (pickUpMax < gachaTopItemInfos[i].PickUpInfos.Length)
                    {
                        pickUpMax = gachaTopItemInfos[i].PickUpInfos.Length;
                    }
                }
            }

            // 真ん中に表示させ、ノード数1でアイテムが1つであるときも対応させる。
            gachaTopItems = scrollRectSnap.CreateNode(gachaTopItemInfos.Length, gachaTopItemInfos.Length, (number, item) =>
            {
                // Node number maps to entry (number + startIndex) mod count, so node 0 gets the
                // startIndex entry; e.g. with 4 entries and startIndex 3, node 1 gets entry (1 +
                // 3) % 4 = 0.
                GachaTopItem gachaTopItem = item.GetComponent<GachaTopItem>();
                gachaTopItem.Init(gachaTopItemInfos[(number + startIndex) % gachaTopItemInfos.Length],characterManager,pickUpMax);
            }, (item) =>
            {
                    // 前後１つずつしかないので、総当りで見つける
                    for (int i = 0; i < gachaTopItems.Length; i++)
                    {
                        // Focus callback: the node passed in gets its pickup shown and its cover
                        // removed, and every other node is covered, so one node is left uncovered
                        // when the item is found.
                        if (gachaTopItems[i] == item)
                        {

                            gachaTopItems[i].GetComponent<GachaTopItem>().SetActivePickUp(true);
                            gachaTopItems[i].GetComponent<GachaTopItem>().setCover(false);
                        }
                        else
                        {
                            gachaTopItems[i].GetComponent<GachaTopItem>().SetActivePickUp(false);
                            gachaTopItems[i].GetComponent<GachaTopItem>().setCover(true);
                        }
                    }
            }, 0, 0);
            
            // Node 0 is uncovered and its pickup shown here directly, so a node is open before any
            // focus change happens.
            GachaTopItem gti = gachaTopItems[0].GetComponent<GachaTopItem>();
            gti.SetActivePickUp(true);
            gti.setCover(false);
            itemButton = gti.LeftExecutionButton.Button;

            // With more than one entry every node is initialised again. Example with 5 entries and
            // startIndex 2: i = 2 reaches node (2+2+1)%5 = 0 with entry (2+2-2+5)%5 = 2, i = 3
            // reaches node 1 with entry 3, and i = 1 reaches node 4 with entry 1, so node 0's
            // neighbours hold the next and previous entries.
            if (gachaTopItemInfos.Length > 1)
            {
                for (int i = 0; i < gachaTopItems.Length; i++)
                {
                    GachaTopItem gachaTopItem = gachaTopItems[(i + gachaTopItems.Length / 2 + 1) % gachaTopItems.Length].GetComponent<GachaTopItem>();
                    gachaTopItem.Init(
                        gachaTopItemInfos[(i + startIndex - gachaTopItems.Length / 2 + gachaTopItemInfos.Length) % gachaTopItemInfos.Length],characterManager,pickUpMax);
                }
            }
            else
            {
                // A single entry only needs node 0, with no wrap-around arithmetic.
                GachaTopItem gachaTopItem = gachaTopItems[0].GetComponent<GachaTopItem>();
                gachaTopItem.Init(gachaTopItemInfos[0],characterManager,pickUpMax);
            }
            // Every pickup character of every entry is added; a DataId shared by several entries
            // is added once per entry.
            for (int j = 0; j < gachaTopItemInfos.Length; j++)
            {
                //キャラクタxxx_1
                if (gachaTopItemInfos[j].PickUpInfos != null)
                {
                    for (int k = 0; k < gachaTopItemInfos[j].PickUpInfos.Length; k++)
                    {
                        //キャラクタxxx_1
                        characterManager.Add(gachaTopItemInfos[j].PickUpInfos[k].DataId);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the review dialog before starting the tutorial scenario. It depends on itemButton
        /// having been set by Init.
        /// </summary>
        public void OnShow()
        {
            //アプリレビュー促し
            appReviewDialog.Open();
            gachaSenario.StartScenario(itemButton.transform.parent, gachaTopItemInfos);
        }
        /// <summary>
        /// 戻るボタン
        /// </summary>

        public void onClickReturnButton()
        {
            // Closing the detail panel waits on its Inactive coroutine, so the back action runs as
            // a coroutine.
            StartCoroutine(SetOnClickReturn());
        }
        private IEnumerator SetOnClickReturn()
        {
            // Back first closes an open detail panel; only when no panel is open does it leave for
            // the home scene.
            if (gachaContents.gameObject.activeSelf)
            {
                // 閉じる処理
                yield return gachaContents.Inactive();
                gachaContents.gameObject.SetActive(false);
            }
            else if (onNextScene != null)
            {
                onNextScene.Invoke(Constants.SCENE_HOME);
            }
        }



        /// <summary>
        /// エスケープ操作
        /// </summary>
        public bool OnEscape()
        {
            // Escape is refused while a draw is flagged as in progress. The checks below also
            // refuse it when the scene is not in front.
            if (gachaScene.IsDraw)
            {
                //通信中
                return false;
            }

            //メッセージボックスが存在する場合メッセージボックスを閉じて終了
            MessageBox[] messageBoxs = GetComponentsInChildren<MessageBox>();
            // Refused while the player's tutorial step is below the tutorial's step count, while
            // any active MessageBox child exists, or while the review dialog is shown.
            // GetComponentsInChildren without arguments finds only active components, so hidden
            // message boxes do not block escape.
            if (UserData.GetPlayerData().step < TutorialScreen.Instance.GetStepLength() || messageBoxs.Length > 0 || appReviewDialog.gameObject.GetActive())
            {
                return false;
            }

            if (!gachaScene.IsActiveAndFront())
            {
                return false;
            }
            //通信中以外の場合SetOnClickReturnを起動し終了
            onClickReturnButton();
            // True tells the caller this page consumed the escape key.
            return true;
        }

        /// <summary>
        /// Disposes the loader and nulls it, so a second call does nothing.
        /// </summary>
        public void SetAssetDispose()
        {
            if (loader != null)
            {
                loader.Dispose();
                loader = null;
            }
        }
        /// <summary>
        /// ガシャ実行ボタン押下時
        /// </summary>
        private void OnClickExecutionButton(ExecutionButtonInfo executionButtonInfo)
        {
            
            //カバーを全て消す前に消すカバーの位置を調べる
            for (int i = 0; i < gachaTopItems.Length; i++)
            {
                // The first uncovered node is the focused one. It is covered again, which also
                // locks horizontal scrolling so the list cannot be swiped while the confirmation
                // is open.
                GachaTopItem gachaTopItem = gachaTopItems[i].GetComponent<GachaTopItem>();
                if (!gachaTopItem.IsActiveCover())
                {
                    //カバーが消えてる部分
                    activeCoverNumber = i;
                    SetCoverEnable(activeCoverNumber, true);
                    break;
                }
            }

            //ガチャ実行確認画面を開く。
            gachaExecutionConfirmation.Open(executionButtonInfo, (info) =>
            {
                //「引く」が押された時
                gachaExecutionConfirmation.gameObject.SetActive(false);
                // The draw runs through StartThrowingCoroutine, so an exception thrown inside
                // ConnectGachaDraw is passed to BaseSystem.HandlingException.
                CoroutineUtil.StartThrowingCoroutine(this, ConnectGachaDraw(executionButtonInfo), (e) =>
                {
                    BaseSystem.HandlingException(e);
                });
            }, OnClickNo);
        }

        /// <summary>
        /// Receives the confirmation's decline result. Only false uncovers the node recorded by
        /// OnClickExecutionButton and unlocks scrolling; true leaves it covered.
        /// </summary>
        private void OnClickNo(bool flag)
        {
            //「次へ」が押された時（鍵を戻す）
            if (!flag)
            {
                SetCoverEnable(activeCoverNumber, flag);
            }
        }
        //全てのcoverをコントロールする
        public void allCoverEnable(bool flag)
        {
            // Applies one cover state to all nodes. Covering locks horizontal scrolling and
            // uncovering unlocks it.
            for (int i = 0; i < gachaTopItems.Length; i++)
            {
                gachaTopItems[i].GetComponent<GachaTopItem>().setCover(flag);
            }
            scrollRectSnap.horizontal = !flag;
        }
        //指定の１つのcoverをコントロールする
        public void SetCoverEnable(int number, bool flag)
        {
            // Scrolling follows this one node's state regardless of the other nodes, so uncovering
            // any node unlocks scrolling.
            gachaTopItems[number].GetComponent<GachaTopItem>().setCover(flag);
            scrollRectSnap.horizontal = !flag;
        }

        /// <summary>
        /// 非表示処理
        /// </summary>
        void OnDisable()
        {
            // gachaTopItems is null before the first Init, so the check allows disabling before
            // setup; the character manager is cleared in every case.
            if (gachaTopItems != null)
            {
                for (int i = 0; i < gachaTopItems.Length; i++)
                {
                    gachaTopItems[i].GetComponent<GachaTopItem>().Delete();
                }
            }
            characterManager.Clear();
        }

        private void OnClickGachaContents(GachaTopItemInfo gachaTopItemInfo)
        {
            // The detail request uses the entry's Id, and the entry's pickups are shown alongside
            // the response.
            StartCoroutine(ConnectGachaDetail(gachaTopItemInfo.Id, gachaTopItemInfo.PickUpInfos));
        }
        /// <summary>
        /// 「情報」ボタン押下時
        /// </summary>
        private void OnClickInfomation(GachaTopItemInfo gachaTopItemInfo)
        {
            //インフォメーションへのボタン使用不可
            CommonMenuScene.GetInstance().SetCommonButton(false);
            // The entry's NewsId selects which news item GetNewsInfo opens.
            StartCoroutine(GetNewsInfo(gachaTopItemInfo.NewsId));
        }

        private IEnumerator ConnectGachaDetail(int gachaManagementId, PickUpInfo[] pickUpInfos)
        {
            // Polls once per frame until done. On success the detail panel opens; otherwise a
            // generic exception is recorded unless one is pending, and HandlingException runs in
            // both cases.
            GachaDetailConnection con = new GachaDetailConnection(gachaManagementId);
            con.Connect();
            while (!con.isDone)
            {
                yield return null;
            }
            if (String.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
            {
                gachaContents.Open(con.GetResponse(), pickUpInfos);
            }
            else if (BaseSystem.GetException() == null)
            {
                BaseSystem.SetException(new Exception());
            }
            BaseSystem.HandlingException();
        }

        private IEnumerator ConnectGachaDraw(ExecutionButtonInfo executionButtonInfo)
        {
            // Waits one frame after the confirmation dialog is hidden before the request starts.
            yield return null;
            GachaDrawConnection con = new GachaDrawConnection(executionButtonInfo.Id, executionButtonInfo.ButtonKind);
            con.Connect();
            while (!con.isDone)
            {
                yield return null;
            }
            // On success the shared GachaData is filled for the movie scene. Its id is also
            // matched by GachaScene on the next list load, so the list reopens on this entry.
            if (String.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
            {
                //チュートリアルのガシャ引いたら完了にします
                gachaSenario.CompleteGachaDraw();
                GachaData gachaData = UserData.GetGachaData();
                gachaData.gachaDrawResponse = con.GetResponse();
                gachaData.id = executionButtonInfo.Id;
                gachaData.cannonPath = executionButtonInfo.ConnonPath;
                gachaData.reviewDialogFlag = true;

                String gachaId = gachaData.id.ToString();
                // Analytics are recorded before the scene change; only the GA call is awaited as a
                // coroutine.
                Analytics.AdjustTrackEvent(gachaId); // Adjust event record
                yield return StartCoroutine(Analytics.TrackEvent(Analytics.GACHA, gachaId, executionButtonInfo.Times));  // GA Gacha event record
                Analytics.TrackTapjoyEvent("ガチャ", executionButtonInfo.Name, executionButtonInfo.Times.ToString(), null, 0L); // Tapjoy gatcha event record

                // Owned characters and then member items are refreshed, with
                // BaseSystem.ThrowException called after each step.
                yield return StartCoroutine(Game.Util.CharacterUtil.GetCharacterList());
                BaseSystem.ThrowException();

                MemberItemsConnection con2 = new MemberItemsConnection();
                con2.Connect();
                while (!con2.isDone)
                {
                    yield return null;
                }
                // A failed item refresh records con2.error as the exception only if none is
                // pending.
                if(String.IsNullOrEmpty(con2.error) && con2.responseCode == HttpStatus.OK){
                    MemberItemsResponse memberItemsResponse = con2.GetResponse ();
                    UserData.GetPlayerData().SetItemResponse(memberItemsResponse);
                } else {
                    if (BaseSystem.GetException() == null)
                    {
                        BaseSystem.SetException(new Exception(con2.error));
                    }
                }

                BaseSystem.ThrowException();
                    
                if (onNextScene != null)
                {
                    // One more frame passes before the movie scene is requested.
                    yield return null;
                    onNextScene.Invoke(Constants.SCENE_GACHA_MOVIE);

                }
            }
            else if (con.responseCode == HttpStatus.BAD_REQUEST)
            {
                // A 400 response carries a refusal message. The draw flag is cleared, menu buttons
                // are refreshed and the focused node is uncovered, so scrolling works again before
                // the popup appears.
                gachaScene.IsDraw = false;
                CommonMenuScene.UpdateHomeButton();
                CommonMenuScene.UpdateShopButton();

                SetCoverEnable(activeCoverNumber,false);

                yield return null;
                // Shortage is cost minus holdings captured when the list was fetched; e.g. a
                // 300-cost draw with 120 held gives 180.
                long shortageNumber = executionButtonInfo.ConsumptionNumber - executionButtonInfo.PossessionNumber;
                
                // The server's message picks the popup.
                switch (con.GetResponse().message)
                {
                    case "shortage item":
                        SoundPlayer.PlaySe(SoundConstants.SE_POPUP01);
                        itemShortage.Open(executionButtonInfo.ItemName, shortageNumber);
                        break;

                    case "shortage diamond":
                        SoundPlayer.PlaySe(SoundConstants.SE_POPUP01);
                        //ダイヤを所持してない時ダイヤ不足UIを表示させる処理
                        diamondShortage.Open("ぴよダイヤ", shortageNumber, executionButtonInfo.PossessionItemID, executionButtonInfo.ConsumptionNumber);
                        // Diamond and coin shortages share the diamond dialog with a different
                        // label, and each highlights its own button in the common menu.
                        CommonMenuScene.SetFocusDiamondButton(true);
                        break;
                    case "shortage coin":
                        SoundPlayer.PlaySe(SoundConstants.SE_POPUP01);
                        //ぴよコインを所持してない時ぴよコイン不足UIを表示させる処理
                        diamondShortage.Open("ぴよコイン", shortageNumber, executionButtonInfo.PossessionItemID, executionButtonInfo.ConsumptionNumber);
                        CommonMenuScene.SetFocusCoinButton(true);
                        break;
                    case "expired gacha":
                    case "limited hour gacha":
                        SoundPlayer.PlaySe(SoundConstants.SE_POPUP01);
                        endPeriod.SetActive(true);
                        // Choice 0 reloads the gacha scene, which fetches the list again; other
                        // choices do nothing here.
                        endPeriod.GetComponent<MessageBox>().Open((number) =>
                        {
                            if (number == 0/*「はい」が押された時*/)
                            {
                                if (onNextScene != null)
                                {
                                    onNextScene.Invoke(Constants.SCENE_GACHA);
                                }
                            }
                        });
                        break;
                    // An unrecognised 400 message is treated as a generic error.
                    default:
                        if (BaseSystem.GetException() == null)
                        {
                            BaseSystem.SetException(new Exception());
                        }
                        break;
                }
            }
            else if (BaseSystem.GetException() == null)
            {
                BaseSystem.SetException(new Exception());
            }
            // Runs after every branch, including the successful one.
            BaseSystem.ThrowException();
        }

        private IEnumerator GetNewsInfo(string newsId)
        {
            NewsConnection con = new NewsConnection();
            con.Connect();
            while (!con.isDone)
            {
                yield return null;
            }
            if (String.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
            {
                // Fetches the whole news list and opens the first item whose id equals newsId. If
                // none matches, no scene change happens and no error is recorded.
                NewsResponseData[] ops = con.GetResponse().news;
                for (int i = 0; i < ops.Length; i++)
                {
                    if (ops[i].id == newsId)
                    {
                        WebViewData webViewData = UserData.GetWebViewData();
                        webViewData.title = WebViewData.Title.None;
                        // The content path is resolved against the storage server before the web
                        // view scene is opened.
                        webViewData.url = ServerSettings.GetStorageUrl(ops[i].content_path);
                        if (onNextScene != null)
                        {
                            onNextScene.Invoke(Constants.SCENE_INFORMATION_WEB_VIEW);
                        }
                        break;
                    }
                }
            }
            else if (BaseSystem.GetException() == null)
            {
                BaseSystem.SetException(new Exception(con.error));
            }
            BaseSystem.HandlingException();
        }

        private IEnumerator StartLoadBundles()
        {
            // Any previous loader is disposed first, so only one loader is held at a time.
            SetAssetDispose();
            loader = new AssetLoader();
            loader.AddTextureRequest("gacha_bunner_standard");
            loader.AddTextureRequest("gacha_bunner_item");
            loader.AddGachaButtonRequest();
            yield return StartCoroutine(loader.Load());
        }
    }
}
