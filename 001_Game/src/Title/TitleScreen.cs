/*
 * Drives the title screen. Init swaps the button sets and freezes the intro animations. OnShow
 * plays those animations and enables touch once the background clip's length has passed; the
 * button handlers then lead to the terms of service, data takeover, inquiry, cache clear or the
 * diamond dialog. Once server time reaches the configured end date, start opens a web-view dialog
 * instead of continuing. Before picking the loading scene or a tutorial return scene, start
 * settles any pending store purchase: it fetches the shop list, initializes in-app purchasing and
 * sends purchase receipts to the server. A shared uiLocker stops button coroutines from
 * overlapping, and enabledTouch gates the start button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using Base.Ui;
using Base.Util;
using Common;
using Common.Ui;
using Game;
using Game.Core.Data;
using Game.Core.Net;
using Game.Util;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Title
{
	public class TitleScreen : MonoBehaviour
	{
		[SerializeField] private TitleScene titleScene;
		[SerializeField] private AudioClip bgm;
		[SerializeField] private AudioClip clickSound;

		[Header("Group:Animations")] [SerializeField]
		private SkeletonGraphic uiAnimation;
		[SerializeField] private Animator bgAnimator;

		[Header("Group:Dialogs")] [SerializeField]
		private YesNoDialog cacheClearConfirm;

		[SerializeField] private MessageBox cacheClearMessage;
		[SerializeField] private MessageBox buyConfirmDialog;
		[SerializeField] private MessageBox buyFinishDialog;
		[SerializeField] private MessageBox noPendingPurchase;
		[SerializeField] private Text idText;
		[SerializeField] private Text versionText;
		[SerializeField] private Button btnTakeOver;
		[SerializeField] private Tutorial.TermsOfService termsOfService;
		[SerializeField] private Animator clear;
		[SerializeField] private Animator data;
		[SerializeField] private Animator inquiry;
		[SerializeField] private Animator diamond;
		[SerializeField] private Shop.DiamondConfirmDialog diamondConfirmDialog;

		[SerializeField] private GameObject buttons;
		[SerializeField] private GameObject closeButtons;

		[SerializeField] private CanvasScaler canvasScaler;
		[SerializeField] private RectTransform window;
		[SerializeField] private Common.WebViewController webViewController;
		[SerializeField] private CanvasGroup dialog;
		[SerializeField] private ButtonAnimationController dialogAnimator;
		[SerializeField] private GameObject dialogObj;
		/// <summary>
		/// Gates OnClickStart. It is set after the intro animation, by EnabledTouch, by the second
		/// terms-of-service callback and by OnClickBack, and it is cleared by each accepted start
		/// click.
		/// </summary>
		private bool enabledTouch;

		/// <summary>
		/// Non-null while a press animation is playing; the Set* coroutines return at once while it
		/// is set, so only one press runs at a time.
		/// </summary>
		private UiLocker uiLocker;
		private DateTime closeTime;

		private WebView.WebViewUtility webViewUtility;
		/// <summary>
		/// When false, LateUpdate keeps the web view matched to the closed-service dialog;
		/// OnClickStart clears it, and Init and OnClickBack set it again.
		/// </summary>
		private bool isClose = true;
		/// <summary>
		/// Offset passed to webViewUtility.SetMargins together with the window size and the dialog
		/// position.
		/// </summary>
		private Vector2 origin = new Vector2(0, -61);

	    /// <summary>
	    /// Parsed in Init and compared again in OnClickStart, so Init must run before the start
	    /// button is used.
	    /// </summary>
	    private DateTime appEndDate;
		/// <summary>
		/// Length of the background "start" clip, read in InitAnimation and waited out in
		/// AnimationRoutine before touch is enabled.
		/// </summary>
		private float animationTime;
		/// <summary>
		/// Filled by ConnectShopList; used to initialize purchasing and to look up items in
		/// ConsumeRoutine.
		/// </summary>
		private ShopListResponse.ShopInfo shopInfo;
		/// <summary>
		/// Ends the wait loop in ConfirmPendingPurchase. It is set by a failed or receipt-less
		/// initialization, by a failed buy result, or when ConsumeRoutine finishes.
		/// </summary>
		private bool finishedBuy;
		/// <summary>
		/// Set by a successful buy result; chooses between the finished and the nothing-pending
		/// message.
		/// </summary>
		private bool existsRestoreProduct;
		private List<UnityEngine.Purchasing.Product> productsWithReceipt = new List<UnityEngine.Purchasing.Product>();

        void Start()
		{
			// Keeps the screen and every dialog hidden until Init activates them.
			gameObject.SetActive(false);
			cacheClearConfirm.gameObject.SetActive(false);
			cacheClearMessage.gameObject.SetActive(false);
			buyConfirmDialog.gameObject.SetActive(false);
			buyFinishDialog.gameObject.SetActive(false);
			noPendingPurchase.gameObject.SetActive(false);
			enabledTouch = false;

			idText.text = UserData.GetPlayerData().rid;
			versionText.text = "1.1.5";
		}

		private void Awake()
		{
			// The WebViewUtility must sit on this same GameObject; SetWebView and LateUpdate
			// depend on it.
			webViewUtility = GetComponent<WebView.WebViewUtility>();
		}

		private void Update()
		{
		}

		void OnDestroy()
		{
			uiAnimation = null;
		}

		/// <summary>
		/// 画面を初期化します.
		/// </summary>
		public void Init()
		{
            // DateTime.Parse throws on a string it can't parse, and the screen then stays
            // inactive, because activation comes later.
            appEndDate = DateTime.Parse(SettingMaster.Get<string>("date_end_application"));

            // Closed when CompareTo is >= 0, so a server time exactly equal to the end date
            // already shows the closed-service buttons.
            if (ServerDateTime.Now.CompareTo(appEndDate) >= 0)
            {
                buttons.SetActive(false);
                closeButtons.SetActive(true);
            }
            else
            {
                buttons.SetActive(true);
                closeButtons.SetActive(false);
            }

            gameObject.SetActive(true);
			SoundManager.PlayBgm(bgm);
			isClose = true;
			// Freezes the animations on their first frame so OnShow can play them from the start.
			InitAnimation();
        }

		public void OnShow()
		{
			// The takeover button is hidden when the player arrives from the maintenance scene.
			if (titleScene.prevSceneName == Constants.SCENE_MAINTENANCE)
			{
				btnTakeOver.gameObject.SetActive(false);
			}
			else
			{
				btnTakeOver.gameObject.SetActive(true);
			}

			StartCoroutine(AnimationRoutine());
		}

		public void OnClickStart()
		{
			if (!enabledTouch)
				return;
            // Cleared at once so that taps during the following asynchronous work are ignored.
            enabledTouch = false;
            SoundManager.PlaySe(clickSound);

            // Closed service: open the dialog with its web view instead of continuing; clearing
            // isClose lets LateUpdate follow the dialog's fade.
            if (ServerDateTime.Now.CompareTo(appEndDate) >= 0)
            {
                isClose = false;
                dialogObj.SetActive(true);
                StartCoroutine(dialogAnimator.Active());
                SetWebView();
            }
            else
            {
                // The first callback starts GotoNextScene through the scene's exception-handling
                // runner; the second callback re-enables touch and opens the terms-of-service
                // scene.
                termsOfService.Open(() => {
                    StartThrowingCoroutine(GotoNextScene(), e => HandlingException());
                }, () => {
                    enabledTouch = true;
                    OpenScene(Constants.SCENE_TERMS_OF_SERVICE);
                });
            }
		}

        public void EnabledTouch()
        {
            enabledTouch = true;
        }

		public void OnClickDataTakeover()
		{
			StartCoroutine(SetDataTakeover());
		}

		private IEnumerator SetDataTakeover()
		{
			// A press already in progress holds uiLocker, so a second tap does nothing.
			if (uiLocker != null)
				yield break;

            using (uiLocker = new UiLocker())
            {
                SoundManager.PlaySe(clickSound);
                data.Play("ButtonPressed", 0, 0);

                yield return new WaitForSeconds(data.GetCurrentAnimatorStateInfo(0).length);
                // Cleared inside the block so the next press can start once the animation time has
                // passed.
                uiLocker = null;
            }

            OpenScene(Constants.SCENE_DATA_TAKEOVER_INPUT);
        }

		public void OnClickInquiry()
		{
			StartCoroutine(SetInquiry());
		}

		private IEnumerator SetInquiry()
		{
			if (uiLocker != null)
				yield break;

            using (uiLocker = new UiLocker())
            {
                SoundManager.PlaySe(clickSound);
                inquiry.Play("ButtonPressed", 0, 0);

                yield return new WaitForSeconds(inquiry.GetCurrentAnimatorStateInfo(0).length);
                // Appends the string from VariousInformationScene.getCantactParameter to the
                // configured inquiry URL.
                Application.OpenURL(SettingMaster.Get<string>("url_inquiry") + VariousInformationScene.getCantactParameter());
                uiLocker = null;
            }
		}

		public void OnClickDiamondConfirm()
		{
			StartCoroutine(SetDiamondConfirm());
		}

		private IEnumerator SetDiamondConfirm()
		{
			if (uiLocker != null)
				yield break;

			using (uiLocker = new UiLocker())
			{
				SoundManager.PlaySe(clickSound);
				diamond.Play("ButtonPressed", 0, 0);

				yield return new WaitForSeconds(diamond.GetCurrentAnimatorStateInfo(0).length);
				diamondConfirmDialog.Open();
				uiLocker = null;
			}
		}

		private IEnumerator GotoNextScene()
		{
		    // A purchase left pending must be settled first. Errors from that flow are recorded
		    // rather than thrown, and ThrowException raises them before any scene change.
		    if (SaveData.GetInstance().isPendingPurchase)
		    {
                yield return StartThrowingCoroutine(ConfirmPendingPurchase(), e => { });
                ThrowException();
            }

		    // Goes to the loading scene if the data version check returns true, if any required
		    // bundle is not cached, or if step is 2 or less. For example, step 3 with current data
		    // and every bundle cached goes to the tutorial return scene and unloads this one.
		    bool loading = BaseSystem.CheckDataVersion(SaveData.GetInstance().dataVersion);
		    loading = loading || !ExistsCache() || UserData.GetPlayerData().step <= 2;
			if (loading)
			{
                ChangeScene(Constants.SCENE_LOADING);
            }
			else
			{
				Tutorial.TutorialScreen.Instance.GetReturnPointScene(
					(string sceneName) => { ChangeScene(sceneName, true); });
			}
		}

		/// <summary>
		/// True only when all eight listed bundles are cached; the first bundle that is missing
		/// returns false.
		/// </summary>
		private bool ExistsCache()
		{
			if (!AssetBundleManager.ExistsCache(AssetData.SOUND_BUNDLE_NAME))
				return false;
			if (!AssetBundleManager.ExistsCache(AssetData.CHARACTER_ICON_BUNDLE_NAME))
				return false;
			if (!AssetBundleManager.ExistsCache(AssetData.ITEM_ICON_BUNDLE_NAME))
				return false;
			if (!AssetBundleManager.ExistsCache(AssetData.WEATHER_BUNDLE_NAME))
				return false;
			if (!AssetBundleManager.ExistsCache(AssetData.LOBBY_STAMP_BUNDLE_NAME))
				return false;
			if (!AssetBundleManager.ExistsCache(AssetData.ARENA_KEY_VISUAL_BUNDLE_NAME))
				return false;
			if (!AssetBundleManager.ExistsCache(AssetData.TIPS_BUNDLE_NAME))
				return false;
			if (!AssetBundleManager.ExistsCache(AssetData.EFFECT_BUNDLE_NAME))
				return false;
			return true;
		}

		/// <summary>
		/// These helpers forward to TitleScene, which owns scene navigation and the
		/// exception-handling coroutine runner.
		/// </summary>
		private void ChangeScene(string sceneName, bool isUnload = false, bool isActiveCurrentScene = false)
		{
			titleScene.ChangeScene(sceneName, isUnload, isActiveCurrentScene);
		}

		private void OpenScene(string sceneName, int stackMax = 2, bool isUnload = false)
		{
			titleScene.OpenScene(sceneName, stackMax, isUnload);
		}

		private Coroutine StartThrowingCoroutine(IEnumerator coroutine, Action<Exception> onExcetion)
		{
			return titleScene.StartThrowingCoroutine(coroutine, onExcetion);
		}

		private void ThrowException()
		{
			titleScene.ThrowException();
		}

		private void HandlingException()
		{
			titleScene.HandlingException();
		}

		///<summary>
		///キャッシュクリア処理
		///</summary>
		public void OnClickCacheClear()
		{
			StartCoroutine(SetCachaClear());
		}

		private IEnumerator SetCachaClear()
		{
			if (uiLocker != null)
				yield break;

            using (uiLocker = new UiLocker())
            {
                SoundManager.PlaySe(clickSound);
                clear.Play("ButtonPressed", 0, 0);
                yield return new WaitForSeconds(clear.GetCurrentAnimatorStateInfo(0).length);
                uiLocker = null;
            }

            // The confirm dialog opens after the locker is released; only a result of 1 starts the
            // clear, and any other result closes without action.
            cacheClearConfirm.Open(o => { if (o == 1) ChaceClear(); });
		}

		private void ChaceClear()
		{
			CoroutineUtil.StartThrowingCoroutine(this, CleanCacheRoutine(), BaseSystem.HandlingException);
		}

		/// <summary>
		/// Behind the loading screen, deletes cached bundles, unloads the loaded bundles and the
		/// information texture cache. It then waits for the user to dismiss the result message and
		/// re-initializes asset bundles behind the loading screen again.
		/// </summary>
		private IEnumerator CleanCacheRoutine()
		{
			using (LoadingScreen.SetEnabled())
			{
				Caching.CleanCache();
				AssetBundleManager.UnloadAllAssetBundle();
				Information.TextureCache.Delete();
			}

			bool closed = false;
			cacheClearMessage.Open(o => { closed = true; });
			while (!closed)
				yield return null;

			using (LoadingScreen.SetEnabled())
			{
				// Re-initialization errors are stored with BaseSystem.SetException, and
				// ThrowException raises them while the loading screen is still up.
				yield return StartThrowingCoroutine(VersionCheckScene.InitializeAssetBundle(), e => BaseSystem.SetException(e));
				ThrowException();
			}
		}

		private void InitAnimation()
		{
			// A speed and time scale of 0 hold both animations on frame 0 of "start" until
			// AnimationRoutine sets them to 1.
			uiAnimation.timeScale = 0.0f;
			bgAnimator.speed = 0.0f;
			bgAnimator.Play("start", 0, 0.0f);
			animationTime = AnimationUtil.GetAnimationLength(bgAnimator.runtimeAnimatorController, "start");
		}

		private IEnumerator AnimationRoutine()
		{
			bgAnimator.speed = 1.0f;
			bgAnimator.Play("start", 0, 0.0f);

			uiAnimation.timeScale = 1.0f;
            // Track 1 plays "start" once and then queues "roop" to loop with no delay.
            uiAnimation.AnimationState.ClearTracks();
            uiAnimation.AnimationState.SetAnimation(1, "start", false);
            uiAnimation.AnimationState.AddAnimation(1, "roop", true, 0.0f);

            yield return new WaitForSeconds(animationTime);
			enabledTouch = true;
		}

		/// <summary>
		/// Waits for the confirm dialog to close and loads the shop list. It then initializes
		/// purchasing behind the loading screen and polls until a callback finishes or the network
		/// drops. Finally it clears the pending flag and shows one of two result messages.
		/// </summary>
		private IEnumerator ConfirmPendingPurchase()
		{
		    bool ok = false;
			buyConfirmDialog.Open(o => { ok = true; });
			while (!ok)
				yield return null;

		    // ConnectShopList and CheckNetworkReachable only record errors; the following
		    // ThrowException is what stops the routine before purchasing starts.
		    yield return ConnectShopList();
		    CheckNetworkReachable();
		    ThrowException();

		    using (LoadingScreen.SetEnabled())
            {
                // Reset before initialization, because the purchase callbacks set them.
                existsRestoreProduct = false;
                finishedBuy = false;

                ShopUtil.InitializeIap(shopInfo, OnInitialized, OnFinishBuy, OnFinishRestore);
                // Stops polling when finishedBuy is set or when connectivity is lost; a lost
                // connection also records an exception for the ThrowException that follows.
                while (!finishedBuy && CheckNetworkReachable())
                    yield return null;
            }
            ThrowException();

            ShopUtil.SetPendingPurchase(false);

		    ok = false;
		    // Shows the finished message only if a successful buy result arrived, and otherwise
		    // the nothing-pending message.
		    if (existsRestoreProduct)
		        buyFinishDialog.Open(o => { ok = true; });
		    else
		        noPendingPurchase.Open(o => { ok = true; });

		    while (!ok)
		        yield return null;
        }

		/// <summary>
		/// With no network, stores a generic exception (unless one is already stored, so the first
		/// error is kept) and returns false; otherwise returns true.
		/// </summary>
		private bool CheckNetworkReachable()
		{
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                if (!BaseSystem.ExistsException())
                    BaseSystem.SetException(new Exception());
                return false;
            }
		    return true;
		}

		/// <summary>
		/// Polls the connection every frame. Success needs both an empty error and HTTP 200; any
		/// other outcome records a generic exception and leaves shopInfo unchanged.
		/// </summary>
		private IEnumerator ConnectShopList()
		{
		    ShopListConnection con = new ShopListConnection();
		    con.Connect();
		    while (!con.isDone)
		        yield return null;

            if (string.IsNullOrEmpty(con.error) && con.responseCode == 200)
            {
                ShopListResponse res = con.GetResponse();
                shopInfo = res.shop;
            }
            else
            {
                if (!BaseSystem.ExistsException())
                    BaseSystem.SetException(new Exception());
            }
        }

		private void OnInitialized(UnityEngine.Purchasing.InitializationFailureReason? error)
		{
            Debug.Log("[TitleScene] OnInitialized()");
            // A failed initialization records its reason and ends the wait loop at once.
            if (error != null)
            {
                BaseSystem.SetException(new Exception(error.ToString()));
                finishedBuy = true;
                return;
            }

            // Products that carry a receipt count as pending. With none, the flag is cleared and
            // the wait ends here; otherwise the wait goes on until a buy callback sets
            // finishedBuy.
            CheckReceipt(IAPManager.GetProducts());
		    if (productsWithReceipt.Count == 0)
		    {
                ShopUtil.SetPendingPurchase(false);
                finishedBuy = true;
		    }
        }

		private void CheckReceipt(UnityEngine.Purchasing.Product[] products)
		{
		    // Rebuilt from scratch on each call, keeping only the products whose receipt is not
		    // null.
		    productsWithReceipt.Clear();
		    foreach (UnityEngine.Purchasing.Product product in products)
		    {
                if (product.receipt == null)
                    continue;

		        productsWithReceipt.Add(product);
            }
		}

		private void OnFinishRestore(bool result)
		{
			Debug.Log("[TitleScene] OnFinishRestore(" + result + ")");
		}

		private void OnFinishBuy(IAPManager.PurchaseResut result)
		{
            Debug.Log("[TitleScene] OnFinishBuy(" + result.product.definition.id + ") transactionID : " + result.product.transactionID);
		    if (result.error != null)
		    {
		        // Only PurchasingUnavailable and PaymentDeclined are recorded as exceptions; any
		        // other failure reason ends the wait silently.
		        if (result.error == UnityEngine.Purchasing.PurchaseFailureReason.PurchasingUnavailable ||
                    result.error == UnityEngine.Purchasing.PurchaseFailureReason.PaymentDeclined)
		        {
		            BaseSystem.SetException(new Exception(result.error.ToString()));
		        }

                finishedBuy = true;
		        return;
		    }

		    // A success hands the receipt to ConsumeRoutine, which sets finishedBuy when it is
		    // done; errors from that routine are discarded.
		    existsRestoreProduct = true;
            StartThrowingCoroutine(ConsumeRoutine(result), e => { });
		}

		private IEnumerator ConsumeRoutine(IAPManager.PurchaseResut result)
		{
			string productId = result.product.definition.id;

            // Products the shop list doesn't know are confirmed with the store without a server
            // call; known items are sent to the server with their receipt first.
            ShopListResponse.ShopItemData data = ShopUtil.GetShopItemData(shopInfo, productId);
		    if (data != null)
		        yield return StartThrowingCoroutine(ConnectPurchase(data, result.product.receipt), e => { });
		    else
		        IAPManager.ConfirmPendingPurchase(productId);

		    finishedBuy = true;
		}

	    private IEnumerator ConnectPurchase(ShopListResponse.ShopItemData data, string receipt)
        {
            string id = data.id;

            ShopBuyPurchaseConnection con = new ShopBuyPurchaseConnection(id, receipt);
            con.Connect();
            while (!con.isDone)
                yield return null;
            ThrowException();

            // Analytics run only after a response with no error and HTTP 200, using the store
            // product's currency code and localized price.
            if (string.IsNullOrEmpty(con.error) && con.responseCode == 200)
            {
                int product_kind = StringUtil.ToInt(data.kind);
                var product = IAPManager.GetProduct(data.serial_id);

                Analytics.TrackPurchaseTapjoy(data.serial_id, product.metadata.isoCurrencyCode, (double)product.metadata.localizedPrice, null);
                Analytics.TrackPurchaseAdjust(product_kind, data.id, product.metadata.isoCurrencyCode, (double)product.metadata.localizedPrice);
                if (!string.IsNullOrEmpty(con.GetResponse().member.total_charge_amount))
                {
                    // long.Parse throws if the total is not a plain integer string.
                    var charge = long.Parse(con.GetResponse().member.total_charge_amount);
                    Analytics.SetTapjoyCohortVariable(Analytics.TOTAL_CHARGE, Analytics.TotalChargeCount(charge));
                }
            }

            // Reached whenever ThrowException does not end the routine, whatever the response
            // status was.
            IAPManager.ConfirmPendingPurchase(data.serial_id);
        }

		private void SetWebView()
		{
			WebViewData webViewData = UserData.GetWebViewData();
			webViewUtility.SetMargins(webViewController, canvasScaler, origin, window.sizeDelta,
				dialog.transform.localPosition);
			webViewUtility.LoadURL(webViewController, ServerSettings.GetStorageUrl(webViewData.urlClose));

			webViewController.SetCallback((string cb) =>
				{
					if (cb.StartsWith("http://") || cb.StartsWith("https://"))
					{
						Application.OpenURL(cb);
					}
				}
			);
		}

        public void OnClickBack()
        {
            // The web view is hidden and its callback removed before the dialog fades out; setting
            // isClose then stops LateUpdate from showing the web view again.
            webViewController.SetVisibility(false);
            webViewController.SetCallback(null);
            StartCoroutine(SetInactive());
            enabledTouch = true;
            isClose = true;
        }

		private IEnumerator SetInactive()
		{
            // dialogObj is deactivated only after the fade-out animation has finished.
            yield return StartCoroutine(dialogAnimator.Inactive());
			dialogObj.SetActive(false);
		}

		private void LateUpdate()
		{
			if (isClose)
				return;

			// The web view is shown only when the dialog is fully opaque (alpha >= 1), so it stays
			// hidden while the dialog fades. Margins are recomputed every frame so the web view
			// follows the dialog.
			bool visible = dialog.alpha >= 1.0f ? true : false;
			webViewController.SetVisibility(visible);
			if (visible)
				webViewUtility.SetMargins(webViewController, canvasScaler, origin, window.sizeDelta,
					dialog.transform.localPosition);
		}
	}
}
