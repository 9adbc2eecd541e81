/*
 * Runs the shop scene: it loads the shop item icon bundles, fetches the shop list from the server,
 * and shows either the menu screen or the item screen for the current Mode. ConnectShopList stores
 * the shop data and character data, decides whether IAP must be set up again, and redraws the
 * screen. A purchase takes one of two paths. Items with price_type "1" go through
 * ConnectBeforePurchase, then IAPManager.Buy, then the OnFinishBuy callback, then ConnectPurchase,
 * which sends the receipt to the server. Other items go through ConnectBuy. Both successful paths
 * refetch the affected player data, open the finish dialog, play the acquisition animation and
 * fetch the shop list again. purchasingProductId links a started store purchase to its callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using Game;
using Game.Core;
using Game.Core.Net;
using Game.Util;
using Base;
using Base.Util;
using Shop;

using ShopMenuScreen = Shop.ShopMenuScreen;
using ShopScreen = Shop.ShopScreen;

/// <summary>
/// ショップ画面.
/// </summary>
public class ShopScene : BaseMenuScene{

	// TickerMasterのIDを画面に合わせて取得
	private static readonly int[] TICKER_ID =
	{
		TickerMaster.SCREEN_SHOP_MENU,
		TickerMaster.SCREEN_SHOP_DIAMOND,
		TickerMaster.SCREEN_SHOP_VIP,
		TickerMaster.SCREEN_SHOP_DEPART,
		TickerMaster.SCREEN_SHOP_MEDAL,
		TickerMaster.SCREEN_SHOP_COIN,
	};


	//---------------------------------------------------

	private static ShopScene instance = null;

	/// <summary>
	/// Shown only in Mode.MENU; InitScreenMode switches between this object and shopScreen.
	/// </summary>
	[SerializeField]
	private ShopMenuScreen menuScreen;

	/// <summary>
	/// Active in every mode except MENU; Refresh and SetScreenMode fill it through the async Setup.
	/// </summary>
	[SerializeField]
	private ShopScreen shopScreen;

	/// <summary>
	/// Hidden in Init. OnShow shows it again while isSetBirthday is false, which happens only after
	/// a shop list reply with the error "not set birthday".
	/// </summary>
	[SerializeField]
	private AgeVerifyDialog ageVerifyDialog;

	/// <summary>
	/// Shared by all three OpenErrorDialog overloads; each passes the current mode along with the
	/// error code.
	/// </summary>
	[SerializeField]
	private BuyErrorDialog buyErrorDialog;

	/// <summary>
	/// Opened only after a successful server purchase reply. Its close callback plays the
	/// acquisition animation and fetches the shop list again.
	/// </summary>
	[SerializeField]
	private BuyFinishDialog buyFinishDialog;

	/// <summary>
	/// Shopデータ.
	/// </summary>
	private ShopListResponse.ShopInfo shopInfo;

	/// <summary>
	/// 誕生日設定済み.
	/// </summary>
	private bool isSetBirthday = false;

	/// <summary>
	/// setBirthdayDialogを開いているか
	/// </summary>
	private bool isOpenSetBirthdayDialogs = false;

	/// <summary>
	/// 初期化済み.
	/// </summary>
	private bool initialized = false;

	/// <summary>
	/// iapが初期化済み.
	/// </summary>
	private bool initializedIap = false;

	/// <summary>
	/// iapの初期化エラー.
	/// </summary>
	private InitializationFailureReason? iapInitializationError = null;

	/// <summary>
	/// 最後の確認日時.
	/// </summary>
	private System.DateTime lastCheckTime;

	/// <summary>
	/// 強制遷移時のモード.
	/// </summary>
	private static Mode startMode = Mode.MENU;

	/// <summary>
	/// 現在のモード.
	/// </summary>
	private static Mode mode = Mode.MENU;

	/// <summary>
	/// 購入中のプロダクトID.
	/// </summary>
	private string purchasingProductId;

	// お金などのキャラクターデータ
	private Dictionary<int, CharacterData> characters = new Dictionary<int, CharacterData>();

	/// <summary>
	/// ローディングスクリーン.
	/// </summary>
	private Common.Ui.LoadingScreen loadingScreen;

	//---------------------------------------------------
	/// <summary>
	/// ショップモード.
	/// </summary>
	public enum Mode{
		/// <summary>
		/// The order matters: SetTicker uses (int)mode as an index into TICKER_ID, so MENU (0)
		/// selects the first entry. Any value added or moved here must be mirrored in that array.
		/// </summary>
		MENU,		// メニュー
		DIAMOND,	// ダイヤ購入画面
		VIP,		// VIP購入画面
		DEPART,		// ヒヨコ百貨店
		MEDAL,		// 交換所
		COIN,		// コイン購入画面
	}


	//---------------------------------------------------

	public ShopScene(){
		// The static instance is set during construction, so GetInstance returns the most recently
		// created ShopScene, or null before one exists.
		instance = this;
	}

	public static ShopScene GetInstance(){
		return instance;
	}


	//---------------------------------------------------

	private void Update(){
		// The shop button is refreshed every frame, but only while this scene is in front and a
		// CommonMenuScene instance exists.
		if(!IsFront()){
			return;
		}
		CommonMenuScene menuScene = CommonMenuScene.GetInstance();
		if(menuScene == null){
			return;
		}
		CommonMenuScene.UpdateShopButton();
	}

	/// <summary>
	/// 開始モードを設定.
	/// </summary>
	public static void SetStartMode( Mode mode){
		// Read once by the next Init and then reset to MENU, so a forced start mode applies to a
		// single entry into the scene only.
		startMode = mode;
	}

	/// <summary>
	/// 現在のモードを取得.
	/// </summary>
	public static Mode GetCurrentMode(){
		// mode is static, so it keeps the last value InitScreenMode set, even outside this scene.
		return mode;
	}


	public override void Init(){
		// Stays false until LoadAssets finishes. Refresh passes it to shopScreen.Setup and toggles
		// the transition animation only when it is true.
		initialized = false;
		base.Init();

		ageVerifyDialog.gameObject.SetActive(false);
		buyErrorDialog.gameObject.SetActive(false);
		buyFinishDialog.gameObject.SetActive(false);

		InitAnimationTitle();
		RefreshAnimationTitle();

		// The pending start mode is applied first and then cleared, so a later normal entry starts
		// at MENU.
		InitScreenMode(startMode);
		startMode = Mode.MENU;
		isOpenSetBirthdayDialogs = false;
		if(prevSceneName != Constants.SCENE_HOME){
			Game.Sound.SoundPlayer.PlayBgm(SoundConstants.BGM_MAIN);
		}
	}

	/// <summary>
	/// アニメーションタイトル設定
	/// </summary>
	public void SetInitAnimationTitle() {
		InitAnimationTitle();
	}

	// ゲッタ・セッタ

	public void SetIsOpenSetBirthdayDialogs(bool b) {
		isOpenSetBirthdayDialogs = b;
	}

	public static bool GetIsOpenSetBirthdayDialogs() {
		// Reads through the static instance, so a ShopScene must have been constructed before this
		// is called.
		return instance.isOpenSetBirthdayDialogs;
	}

	/// <summary>
	/// Icon bundles are loaded before the shop list is fetched. initialized becomes true only after
	/// both steps and their ThrowException checks have run.
	/// </summary>
	public override IEnumerator LoadAssets(){
		yield return base.LoadAssets();

		yield return StartCoroutine(StartLoadBundles());
		ThrowException();

		yield return StartThrowingCoroutine(ConnectShopList(), null);
		ThrowException();

		initialized = true;
	}

	/// <summary>
	/// 年齢認証ダイアログ開いてるか
	/// </summary>
	/// <returns></returns>
	public bool isActiveAgeVerifyDialogs() {
		return ageVerifyDialog.isActiveDialogs();
	}

	/// <summary>
	/// アセットバンドル読み込み.
	/// </summary>
	private IEnumerator StartLoadBundles(){
		// Only shop item icons are requested here.
		AssetLoader loader = new AssetLoader();
		loader.AddShopItemIconRequest();

		yield return StartCoroutine(loader.Load());
	}


	public override void OnShow(){
		base.OnShow();

		// メニュー画面を表示
		menuScreen.OnShow();

		ActiveAnimationTitle();

		// ConnectShopList sets isSetBirthday to true before it connects and sets it to false only
		// on the "not set birthday" reply, so the age dialog appears only in that case.
		if( !isSetBirthday)
			ageVerifyDialog.gameObject.SetActive(true);

		StartCoroutine(Analytics.TrackEvent(Analytics.SHOP, "1", 1));
	}

	public override void OnActivate(){
		base.OnActivate();

		Tutorial.HelpScreen.Instance.Open( Tutorial.HelpScreen.Timing.Shop, null );

		// The ticker is set again on activation so that it matches the static mode, which may have
		// changed since InitScreenMode ran.
		SetTicker(mode);
	}

	public override void Dispose(){
		base.Dispose();
		// A new ShopScene starts with initializedIap set to false, so InitializeIapRoutine will
		// initialize IAP again after this disposal.
		IAPManager.Dispose();
	}

	/// <summary>
	/// ショップ表示を更新する.
	/// </summary>
	private IEnumerator Refresh(){
		// MENU is set up synchronously. Other modes hold a UiLocker while the async
		// shopScreen.Setup runs, so input is blocked until the items are built.
		if( mode == Mode.MENU){
			menuScreen.Setup(shopInfo);
		}
		else{
			using (new Base.Ui.UiLocker(gameObject))
			{
				yield return StartCoroutine(shopScreen.Setup(mode, shopInfo, initialized));

				RefreshAnimationButton();

				RefreshAnimationTitle();

				// The transition animation is switched off and back on only after LoadAssets has
				// finished; during the first load it is left as Setup leaves it.
				if (initialized)
				{
					// アニメーションチェック
					shopScreen.SetEnabledTransitionAnimation(false);
					shopScreen.SetEnabledTransitionAnimation(true);
				}
			}
		}
	}

	public override IEnumerator InactiveEffect ()
	{

		return base.InactiveEffect();

		
	}

	/// <summary>
	/// 現在のショップモードを返す.
	/// </summary>
	/// <returns>ショップモード.</returns>
	public Mode GetMode(){
		return mode;
	}

	/// <summary>
	/// ショップ表示を指定のモードで更新.
	/// </summary>
	/// <param name="mode">Mode.</param>
	private IEnumerator SetScreenMode( Mode mode){
		// InitScreenMode runs first so that the static mode, the visible screen and the ticker are
		// already switched before Setup. Setup always gets false here, so no transition-animation
		// toggle happens on a mode change.
		InitScreenMode(mode);

		if( mode == Mode.MENU){
			menuScreen.Setup(shopInfo);
		}
		else{
			yield return StartCoroutine(shopScreen.Setup(mode, shopInfo, false));
		}

		InitAnimationTitle();

		RefreshAnimationButton();
		RefreshAnimationTitle();

		CommonMenuScene.UpdateShopButton();
	}

	/// <summary>
	/// ショップの表示を初期化.
	/// </summary>
	private void InitScreenMode(Mode mode){
		// The static field is written before the screens are set up, so GetCurrentMode already
		// returns the new mode while they are built.
		ShopScene.mode = mode;
		menuScreen.gameObject.SetActive( mode == Mode.MENU);
		shopScreen.gameObject.SetActive( mode != Mode.MENU);

		menuScreen.Init();
		shopScreen.Init(mode);

		// GetComponentsInChildren skips inactive objects by default, so only open MessageBox
		// dialogs are closed. They would otherwise stay over the new mode's screen.
		MessageBox[] dialogs = GetComponentsInChildren<MessageBox>();
		if( dialogs.Length > 0){
			foreach( MessageBox d in dialogs){
				d.OnClickClose();
			}
		}

		SetTicker(mode);
	}

	/// <summary>
	/// ティッカーメッセージをセット.
	/// </summary>
	public void SetTicker(Mode mode) {
		// Indexes by enum position; for example, Mode.VIP (2) selects
		// TickerMaster.SCREEN_SHOP_VIP.
		TickerController.SetTickerMessage(TICKER_ID[ (int)mode ]);
	}

	/// <summary>
	/// 指定のモードに画面を切り替える.(ワイプを使用)
	/// </summary>
	/// <param name="mode">Mode.</param>
	public void SetScreenModeWithWipe( Mode mode){
		// Starts the transition and returns at once; the UiLocker inside the routine blocks input
		// until it ends.
		StartCoroutine(ChangeModeRoutine(mode));
	}

	private IEnumerator ChangeModeRoutine(Mode mode){
		// The order matters. The menu, title, buttons and common scene are faded out first. The
		// content is swapped while nothing is visible. Then everything is faded back in and
		// reactivated. The lock covers the whole sequence.
		using (new Base.Ui.UiLocker(gameObject))
		{

			CommonScene common = CommonScene.GetInstance();
			CommonScene.SetWipe2Transition(false);
			yield return CommonMenuScene.GetInstance().InactiveEffect();

			InactiveAnimationTitle();

			yield return InactiveAnimationButton();

			yield return common.InactiveEffect();

			// The mode switch runs between the inactive and active effects, so the rebuild happens
			// while the screen is hidden.
			yield return StartCoroutine(SetScreenMode(mode));

			RefreshAnimationButton();
			RefreshAnimationTitle();

			CommonMenuScene.GetInstance().OnHide();
			yield return common.ActiveEffect();
			CommonMenuScene.PlayInMenuAnim();

			ActiveAnimationButton();
			ActiveAnimationTitle();


		}
	}

	/// <summary>
	/// キャラクターデータ抽出
	/// </summary>
	/// <returns>キャラクターデータ。</returns>
	public CharacterData GetCharacterData(int id){
		// Uses the dictionary indexer, so an id missing from the last shop list's characters
		// throws KeyNotFoundException.
		return characters[id];
	}



	/// <summary>
	/// WebViewを開く.
	/// </summary>
	/// <param name="url">URL.</param>
	public void OpenWebView( string url){
		// Fills the shared WebViewData before OpenScene switches to the web view scene.
		WebViewData data = UserData.GetWebViewData();
		data.title = WebViewData.Title.None;
		data.url = url;
		data.bgColor = Color.white;

		OpenScene(Constants.SCENE_WEB_VIEW, 2, false);
	}

	//---------------------------------------------------------------------
	// IAP 処理系
	//---------------------------------------------------------------------

	/// <summary>
	/// iapを初期化.
	/// </summary>
	public IEnumerator InitializeIapRoutine(){
		// If IAP is already initialized, this returns at once. Otherwise it clears the old error,
		// starts initialization with OnInitialized as the result callback and OnFinishBuy as the
		// purchase callback, and then polls each frame. Callers should check
		// GetIapInitializationError afterward.
		if( initializedIap){
			//既に初期化済み
			yield break;
		}

		iapInitializationError = null;
		ShopUtil.InitializeIap(shopInfo, OnInitialized, OnFinishBuy);

		//初期化完了を待つ
		while(!FinishedIapInitialization()){
			yield return null;
		}
	}

	/// <summary>
	/// IAPの初期化が完了したか確認.
	/// </summary>
	/// <returns><c>true</c> 完了. <c>false</c> 失敗.</returns>
	private bool FinishedIapInitialization(){
		// Finished means either success was recorded or an error was stored; either way the
		// polling loop stops.
		return initializedIap || iapInitializationError != null;
	}

	/// <summary>
	/// IAPの初期化エラーを取得
	/// </summary>
	/// <returns>The initialization error.</returns>
	public InitializationFailureReason? GetIapInitializationError(){
		return iapInitializationError;
	}

	/// <summary>
	/// 初期化完了時のコールバック.
	/// </summary>
	/// <param name="error">Error.</param>
	private void OnInitialized(InitializationFailureReason? error){
		iapInitializationError = error;
		// A null error means success; any error leaves initializedIap false, so a later
		// InitializeIapRoutine call tries again.
		initializedIap = error == null;
	}

	/// <summary>
	/// IAPエラーダイアログを開く.
	/// </summary>
	/// <param name="error">Error.</param>
	public void OpenErrorDialog( InitializationFailureReason? error){
		// A null error means nothing failed, so no dialog is opened.
		if(error == null){
			return;
		}

		if(error == InitializationFailureReason.PurchasingUnavailable && error != null){
			// 通信状態や環境のせいで起動しなかった場合
			buyErrorDialog.Open(BuyErrorDialog.ErrorCode.PURCHASING_UNAVAILABLE, mode, string.Empty);
		} else {
			// それ以外のエラー
			buyErrorDialog.Open(BuyErrorDialog.ErrorCode.ERROR, mode, string.Empty);
		}
	}

	//---------------------------------------------------------------------
	// データ関連の処理
	//---------------------------------------------------------------------

	/// <summary>
	/// IAPの初期化が必要か判定.
	/// </summary>
	/// <returns><c>true</c> 初期化が必要. <c>false</c> 初期化は不要.</returns>
	private bool ShouldInitialize(){
		// Finds the latest start_on among items that have price_type "1" and have already started,
		// across all five lists, and compares it with the previous call's value. For example:
		// lastCheckTime is at its default 0 ticks and the latest released item started at 10:00,
		// so changed is true. A second call with the same data finds 10:00 > 10:00 false. shopInfo
		// must already be set.
		System.DateTime now = ServerDateTime.Now;
		System.DateTime maxLastUpdateTime = new System.DateTime(0);

		List<ShopListResponse.ShopItemData[]> shops = new List<ShopListResponse.ShopItemData[]> {
			shopInfo.diamond, shopInfo.vip, shopInfo.bank, shopInfo.medal, shopInfo.all
		};
		foreach(ShopListResponse.ShopItemData[] items in shops){
			if(items == null){
				continue;
			}

			foreach(ShopListResponse.ShopItemData item in items){
				if( item.price_type != "1"){
					continue;
				}

				// Items whose start_on cannot be converted are skipped, as are items that have not
				// started yet. An item therefore counts only once its start time has passed.
				System.DateTime? start = ServerDateTime.ToDateTime(item.start_on);
				if(start == null){
					continue;
				}
				if(start != null && start.Value > now){
					continue;	// 上がってないアイテム
				}

				if(start != null && start.Value > maxLastUpdateTime){
					maxLastUpdateTime = start.Value;
				}
			}
		}

		bool changed = maxLastUpdateTime > lastCheckTime;
		// Always overwritten, even with a smaller value. If the latest item disappears, the next
		// comparison is made against the lower time.
		lastCheckTime = maxLastUpdateTime;
		return !initializedIap || changed;
	}

	/// <summary>
	/// ショップ一覧を取得.
	/// </summary>
	public void GetShopList(System.Action<bool> onFinish = null){
		// Exceptions from the fetch are passed to BaseSystem.HandlingException instead of going to
		// a caller.
		StartThrowingCoroutine(ConnectShopList(onFinish), e =>
		{
			BaseSystem.HandlingException(e);
		});
	}

	/// <summary>
	/// ショップ一覧を取得する通信.
	/// </summary>
	public IEnumerator ConnectShopList(System.Action<bool> onFinish = null){
		isSetBirthday = true;
		bool success = false;

		ShopListConnection con = new ShopListConnection();
		con.Connect(true);

		while( !con.isDone)
		{
			yield return null;
		}

		ThrowException();

		// Success requires both an empty error and HTTP 200.
		if( string.IsNullOrEmpty(con.error) && con.responseCode == 200)
		{
			//通信成功
			ShopListResponse res = con.GetResponse();

			if( res.member_items != null){
				UserData.GetPlayerData().SetMemberItemResponse(res.member_items);
			}

			// shopInfo is replaced before ShouldInitialize and Refresh, because both read it.
			shopInfo = res.shop;
			success = true;

			SetCharacters(res.characters);
			// ShouldInitialize reads the old initializedIap value. An already initialized IAP
			// stays marked ready unless a newly released price_type "1" item appeared; in that
			// case the flag drops to false, and the next InitializeIapRoutine sets IAP up again
			// with the new shopInfo.
			initializedIap = !ShouldInitialize();
			yield return Refresh();
		}
		else if(con.error == "not set birthday")
		{
			// 年齢認証がすんでいない時は、エラーとみなさない。
			isSetBirthday = false;
		}
		else
		{
			//通信エラー
			BaseSystem.ThrowException( new System.Exception());
		}

		// onFinish receives true only for the successful reply.
		if( onFinish != null){
			onFinish(success);
		}
	}

	/// <summary>
	/// お金などを持ったキャラクターデータをセット.
	/// </summary>
	/// <param name="characters">Characters.</param>
	private void SetCharacters(Dictionary<string, PresentCharacterData> characters)
	{
		// A null map keeps the previous characters; otherwise the dictionary is rebuilt from
		// scratch.
		if (characters == null)
		{
			return;
		}

		this.characters.Clear();
		foreach (KeyValuePair<string, PresentCharacterData> pair in characters)
		{
			CharacterData character = new CharacterData(pair.Value);
			// Keys are converted to int. If two keys convert to the same value, Dictionary.Add
			// throws ArgumentException.
			int id = StringUtil.ToInt(pair.Key);
			this.characters.Add(id, character);
		}

	}

	/// <summary>
	/// ショップのラインナップを取得.
	/// </summary>
	/// <returns>The shop items.</returns>
	/// <param name="mode">Mode.</param>
	public ShopListResponse.ShopItemData[] GetShopItems( Mode mode){
		// DEPART maps to the bank list and COIN to the all list. MENU, or any other value, returns
		// null.
		if( mode == Mode.DIAMOND){
			// ダイヤのショップ
			return shopInfo.diamond;
		}
		else if(mode == Mode.VIP){
			// VIP ショップ
			return shopInfo.vip;
		}
		else if(mode == Mode.DEPART){
			// ひよこ銀行ショップ
			return shopInfo.bank;
		}
		else if(mode == Mode.MEDAL){
			// メダルのショップ
			return shopInfo.medal;
		}
		else if(mode == Mode.COIN){
			// そのた
			return shopInfo.all;
		}

		return null;
	}

	//---------------------------------------------------------------------
	// 購入
	//---------------------------------------------------------------------

	/// <summary>
	/// ダイアログ開いてるか
	/// </summary>
	/// <returns></returns>
	public bool IsOpenDialogs() {

		// True if any active MessageBox child exists or the age verification dialog is active in
		// the hierarchy.
		MessageBox[] dialogs = GetComponentsInChildren<MessageBox>();
		return dialogs.Length > 0 || ageVerifyDialog.gameObject.activeInHierarchy;
	}

	/// <summary>
	/// 購入.
	/// </summary>
	/// <param name="data">Data.</param>
	public void Buy( ShopListResponse.ShopItemData data){
		// price_type "1" items first get a server pre-check and then go to a store purchase. All
		// other items are bought directly on the server. Failures on both paths go to
		// HandlingException.
		if(data.price_type == "1"){
			StartThrowingCoroutine( ConnectBeforePurchase(data), e =>
			{
				HandlingException();
			});
		}
		else{
			StartThrowingCoroutine( ConnectBuy(data), e =>
			{
				HandlingException();
			});
		}
	}

	/// <summary>
	/// IAP購入イベント.
	/// </summary>
	/// <param name="result">Result.</param>
	private void OnFinishBuy(IAPManager.PurchaseResut result){
		// The loading screen shown by ConnectBeforePurchase is removed on every result.
		if(loadingScreen != null){
			loadingScreen.Dispose();
		}
		loadingScreen = null;

		string productId = result.product.definition.id;
		if(result.error == null){
			ShopListResponse.ShopItemData data = ShopUtil.GetShopItemData(shopInfo, productId);

			// A result is sent to the server only if the product is in shopInfo and matches the
			// purchase this scene started. ConnectPurchase then confirms the pending purchase
			// itself.
			if(data != null && productId == purchasingProductId){
				StartThrowingCoroutine( ConnectPurchase(data, result.product.receipt), e =>
					{
						HandlingException();
					});
				return;
			}
		}
		else if(purchasingProductId != null){
			// エラーを表示
			OpenErrorDialog(result.error);
			purchasingProductId = null;
		}

		// Every result not passed to ConnectPurchase is confirmed here and the pending flag is
		// cleared.
		IAPManager.ConfirmPendingPurchase(productId);
		ShopUtil.SetPendingPurchase(false);
	}

	/// <summary>
	/// 購入通信.
	/// </summary>
	private IEnumerator ConnectBuy( ShopListResponse.ShopItemData data){
		// Balances are captured before buying so that PlayAcquisitionAnimation can compare them
		// once the data is refreshed. For example, 500 coins before and 800 after plays the coin
		// animation.
		long coin = UserData.GetPlayerData().coin;
		long diamond = UserData.GetPlayerData().diamond;

		string id = data.id;
		ShopBuyConnection con = new ShopBuyConnection(id);
		con.Connect(true);

		while( !con.isDone)
		{
			yield return null;
		}
		ThrowException();

		if( string.IsNullOrEmpty(con.error) && con.responseCode == 200)
		{
			// 通信成功
			int type = StringUtil.ToInt(data.kind);
			yield return StartCoroutine(RefreshData(type));
			ThrowException();

			// 購入イベント送信
			SetTokenEvent(data);

			//購入完了ダイアログ
			buyFinishDialog.Open(mode, con.GetResponse().soul_convert, o => {
				PlayAcquisitionAnimation(coin, diamond);
				//再取得しておく
				GetShopList();
			});
		}
		else if( !string.IsNullOrEmpty(con.error))
		{
			// アプリの対処が必要なエラーレスポンス.
			OpenErrorDialog( data, con.error);
		}
		else
		{
			// エラーダイアログ開く
			BaseSystem.ThrowException( new System.Exception());
		}
	}

	/// <summary>
	/// 購入イベントを送信.
	/// </summary>
	/// <param name="data">Data.</param>
	private void SetTokenEvent( ShopListResponse.ShopItemData data){
		StartCoroutine(Analytics.TrackEvent(Analytics.SHOP, data.id.ToString(), 1));

		string itemName = data.name;
		if(mode == Mode.COIN){
			Analytics.TrackTapjoyEvent("アイテム", "よろず商店", itemName, null, 0);
		}
		else if(mode == Mode.DEPART){
			Analytics.TrackTapjoyEvent("アイテム", "ひよこ百貨店", itemName, null, 0);
		}
		else if(mode == Mode.VIP){
			Analytics.TrackTapjoyEvent("アイテム", "VIP", data.name, null, 0);
		}
		else if(mode == Mode.MEDAL){
			Analytics.TrackTapjoyEvent("アイテム", "交換所", itemName, null, 0);
		}
		else if(mode == Mode.DIAMOND){
			Analytics.TrackTapjoyEvent("アイテム", "ダイヤ宝石店", itemName, null, 0);
		}

		// Items with a positive random_id are all reported as one event. Otherwise, names
		// containing the diamond label share one event, and every other item uses its own name as
		// the event.
		if(StringUtil.ToInt(data.random_id) > 0){
			Analytics.AdjustTrackEvent("buy_dailyitem");
		}
		else if(itemName.Contains("ぴよダイヤ")){
			Analytics.AdjustTrackEvent("ぴよダイヤ");
		}
		else{
			Analytics.AdjustTrackEvent(itemName);
		}

		int priceNum = StringUtil.ToInt(data.price_item_num);
		if(data.price_item_id == "900201"){
			// ぴよコインで購入
			StartCoroutine(Analytics.TrackEvent(Analytics.SHOP_COIN, "1", priceNum));
		}
		if(data.price_item_id == "900101"){
			// ダイヤで購入
			StartCoroutine(Analytics.TrackEvent(Analytics.SHOP_DAIA, "1", priceNum));
		}
	}

	/// <summary>
	/// エラーの種類によってダイアログを開く.
	/// </summary>
	private void OpenErrorDialog( ShopListResponse.ShopItemData data, string error){
		// Maps ShopBuyConnection error constants to dialog codes. For a diamond or coin shortage
		// it also highlights the matching menu button so the player can buy more.
		if( string.IsNullOrEmpty(error)){
			return;
		}

		if(error == ShopBuyConnection.ERROR_ALREADY_MAX_STAMINA){
			// 対戦力上限到達
			buyErrorDialog.Open(BuyErrorDialog.ErrorCode.ACTIVITY_FULL, mode, string.Empty);
		}
		else if(error == ShopBuyConnection.ERROR_SHORTAGE_DIAMOND){
			// ダイヤ不足
			buyErrorDialog.Open(BuyErrorDialog.ErrorCode.DIAMOND_SHORTAGE, mode, string.Empty);
			CommonMenuScene.SetFocusDiamondButton(true);
		}
		else if(error == ShopBuyConnection.ERROR_SHORTAGE_COIN){
			// ぴよコイン不足
			buyErrorDialog.Open(BuyErrorDialog.ErrorCode.COIN_SHORTAGE, mode, string.Empty);
			CommonMenuScene.SetFocusCoinButton(true);
		}
		else if(error == ShopBuyConnection.ERROR_SHORTAGE_ITEM){
			// 交換所のアイテムが足りない
			ItemMaster m = ItemMaster.Get(StringUtil.ToInt(data.price_item_id));
			// Names the item used as the price; if ItemMaster has no entry, an empty name is
			// passed.
			string itemName = (m == null) ? string.Empty : m.name;
			buyErrorDialog.Open(BuyErrorDialog.ErrorCode.ITEM_SHORTAGE, mode, itemName);
		}
		else if(error == ShopBuyConnection.ERROR_EXPIRED_SHOP_DATA){
			// 販売終了
			buyErrorDialog.Open(BuyErrorDialog.ErrorCode.SALE_END, mode, string.Empty);
		}
		else if(error == ShopBuyConnection.ERROR_ALREADY_HAVE_MAX_ITEM){
			// もうもてません
			buyErrorDialog.Open(BuyErrorDialog.ErrorCode.ITEM_MAX, mode, string.Empty);
		}
		else if(error == ShopBuyConnection.ERROR_EXCEED_LIMIT_CHARGE){
			// もうチャージしできません
			buyErrorDialog.Open(BuyErrorDialog.ErrorCode.LIMIT_CHARGE, mode, string.Empty);
		}
		else{
			// それ以外のエラー
			buyErrorDialog.Open(BuyErrorDialog.ErrorCode.ERROR, mode, string.Empty);
		}
	}

	/// <summary>
	/// IAPのエラーダイアログを開く.
	/// </summary>
	/// <param name="error">Error.</param>
	private void OpenErrorDialog( PurchaseFailureReason? error){
		if(error == null){
			return;
		}

		// Only PurchasingUnavailable gets its own code; every other failure reason shows the
		// generic error.
		if(error == PurchaseFailureReason.PurchasingUnavailable){
			// 通信状態や環境のせいで起動しなかった場合
			buyErrorDialog.Open(BuyErrorDialog.ErrorCode.PURCHASING_UNAVAILABLE, mode, string.Empty);
		} else {
			// それ以外のエラー
			buyErrorDialog.Open(BuyErrorDialog.ErrorCode.ERROR, mode, string.Empty);
		}
	}

	/// <summary>
	/// 購入前通信.
	/// </summary>
	private IEnumerator ConnectBeforePurchase( ShopListResponse.ShopItemData data){
		long diamond = UserData.GetPlayerData().diamond;

		string id = data.id;
		ShopBeforeBuyPurchaseConnection con = new ShopBeforeBuyPurchaseConnection(id);
		con.Connect(true);

		while( !con.isDone)
		{
			yield return null;
		}
		ThrowException();

		if( string.IsNullOrEmpty(con.error) && con.responseCode == 200)
		{
			// 問題なし

			ShopUtil.SetPendingPurchase(true);

			purchasingProductId = data.serial_id;
			// Stays on screen until OnFinishBuy disposes it.
			loadingScreen = Common.Ui.LoadingScreen.SetEnabled();
			IAPManager.Buy(data.serial_id, UserData.GetPlayerData().id);
		}
		else if( !string.IsNullOrEmpty(con.error))
		{
			// アプリの対処が必要なエラーレスポンス
			OpenErrorDialog( data, con.error);
		}
		else
		{
			// エラーダイアログ開く
			BaseSystem.ThrowException( new System.Exception());
		}
	}

	/// <summary>
	/// IAP購入通信
	/// </summary>
	private IEnumerator ConnectPurchase( ShopListResponse.ShopItemData data, string receipt){

		long coin = UserData.GetPlayerData().coin;
		long diamond = UserData.GetPlayerData().diamond;

		string id = data.id;
		ShopBuyPurchaseConnection con = new ShopBuyPurchaseConnection(id, receipt);
		con.Connect(true);

		while( !con.isDone)
		{
			yield return null;
		}
		ThrowException();

		// Confirmation and clearing of the pending flag happen before the reply is checked, so
		// they run for both success and error replies.
		IAPManager.ConfirmPendingPurchase(data.serial_id);
		ShopUtil.SetPendingPurchase(false);
		if( string.IsNullOrEmpty(con.error) && con.responseCode == 200)
		{
			// 通信成功
			int type = StringUtil.ToInt(data.kind);
			yield return StartCoroutine(RefreshData(type));
			ThrowException();

			// 課金額トラッキング
			Product product = IAPManager.GetProduct(data.serial_id);
			Analytics.TrackPurchaseTapjoy(data.serial_id, product.metadata.isoCurrencyCode, (double)product.metadata.localizedPrice);
			Analytics.TrackPurchaseAdjust(type, data.id, product.metadata.isoCurrencyCode, (double)product.metadata.localizedPrice);
			StartCoroutine(Analytics.TrackEvent(Analytics.SHOP, data.id.ToString(), 1));
			if (!string.IsNullOrEmpty(con.GetResponse().member.total_charge_amount))
			{
				// Parsed only when non-empty; a value that is not numeric would make long.Parse
				// throw FormatException.
				long totalChargeAmount = long.Parse(con.GetResponse().member.total_charge_amount);
				Analytics.SetTapjoyCohortVariable(Analytics.TOTAL_CHARGE, Analytics.TotalChargeCount(totalChargeAmount));
			}

			//購入完了ダイアログ
			buyFinishDialog.Open(mode, con.GetResponse().soul_convert, o => {
				PlayAcquisitionAnimation(coin, diamond);
				//再取得しておく
				GetShopList();
			});
		}
		else if( !string.IsNullOrEmpty(con.error))
		{
			// アプリの対処が必要なエラーレスポンス
			OpenErrorDialog( data, con.error);
		}
		else
		{
			// エラーダイアログ開く
			BaseSystem.ThrowException( new System.Exception());
		}

		// Cleared after the reply is handled, so a later callback for the same product no longer
		// matches in OnFinishBuy.
		purchasingProductId = null;
	}

	/// <summary>
	/// 購入時の取得アニメーションを再生
	/// </summary>
	/// <param name="lastCoin"></param>
	/// <param name="lastDiamond"></param>
	private void PlayAcquisitionAnimation(long lastCoin, long lastDiamond)
	{
		// Only increases trigger an animation; spending coins or diamonds plays nothing.
		bool isCoinChange = UserData.GetPlayerData().coin > lastCoin;
		bool isDiamondChange = UserData.GetPlayerData().diamond > lastDiamond;
		// ぴよコインが増えていたらコインと交換所のアイコンの上でコインが跳ね始めるアニメーションを再生
		if( isCoinChange)
		{
			Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_SHOP_COIN);
			CommonMenuScene.PlayCoinAcquisitionAnimation();
		}
		// ダイヤが増えていたら、ダイヤのアイコンの上でダイヤが回転を始めるアニメーション再生
		if( isDiamondChange)
		{
			Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_SHOP_STONE);
			CommonMenuScene.PlayDiamondAcquisitionAnimation();
		}
	}

	/// <summary>
	/// 商品種別ごとのデータを再取得.
	/// </summary>
	/// <param name="type">Type.</param>
	private IEnumerator RefreshData(int type){
		// Character kinds refetch the character list, team kinds refetch the unit list, and the
		// four item kinds refetch items; any other kind refetches nothing.
		if(type == ShopMaster.TYPE_CHARACTER){
			// ビヨリ購入
			yield return StartCoroutine(CharacterUtil.GetCharacterList());
		}
		else if(type == ShopMaster.TYPE_TEAM){
			// ユニット購入
			yield return StartCoroutine(GetUnitList());
		}
		else if(type == ShopMaster.TYPE_ETC || type == ShopMaster.TYPE_KEY
		        || type == ShopMaster.TYPE_PACK || type == ShopMaster.TYPE_RACE_ITEM){
			// アイテム系( その他 鍵 パック レース)
			yield return StartCoroutine(GetItemList());
		}
	}

	/// <summary>
	/// ポケットユニットを再取得する.
	/// </summary>
	private IEnumerator GetUnitList(){
		UnitListConnection con = new UnitListConnection();
		con.Connect(true);

		while( !con.isDone)
		{
			yield return null;
		}

		// Only con.error is checked here, not responseCode. On failure an exception is recorded
		// only if none is already pending, so the first error is kept for the caller's
		// ThrowException.
		if( string.IsNullOrEmpty(con.error))
		{
			//通信成功
			UnitListResponse res = con.GetResponse();
			UserData.GetPlayerData().SetUnitResponse(res);
		}
		else if( BaseSystem.GetException() == null)
		{
			//通信エラー
			BaseSystem.SetException( new System.Exception(con.error));
		}
	}

	/// <summary>
	/// アイテムを再取得する.
	/// </summary>
	private IEnumerator GetItemList(){
		MemberItemsConnection con = new MemberItemsConnection();
		con.Connect(true);

		while( !con.isDone)
		{
			yield return null;
		}

		// Uses the same rule as GetUnitList: an empty error stores the items, and otherwise the
		// first pending exception is kept.
		if( string.IsNullOrEmpty(con.error))
		{
			//通信成功
			MemberItemsResponse res = con.GetResponse();
			UserData.GetPlayerData().SetItemResponse(res);
		}
		else if( BaseSystem.GetException() == null)
		{
			//通信エラー
			BaseSystem.SetException( new System.Exception(con.error));
		}
	}
}
