/*
 * Wraps Unity IAP in one persistent instance. Initialize registers products and callbacks and
 * starts store setup, which answers through OnInitialized or OnInitializeFailed. After setup, Buy
 * starts a purchase whose outcome arrives in ProcessPurchase or OnPurchaseFailed and is passed to
 * onFinishBuy. Successful purchases stay pending until ConfirmPendingPurchase is called with the
 * product id, and the static methods all go through the instance set in the first Awake.
 */
using Purchasing = UnityEngine.Purchasing;
using UnityEngine;
using UnityEngine.Purchasing.Extension;
using System;
using System.Collections.Generic;

/// <summary>
/// In-App-Purchaseマネージャー.
/// 使用する製品はShopProductsのprefabにて定義する。
/// </summary>
public class IAPManager : MonoBehaviour, Purchasing.IStoreListener
{
    public class ShopProduct
    {
        public string id;
        public Purchasing.ProductType type;
    }

    /// <summary>
    /// Carries the purchased or failed product; error is null on success and holds the store's
    /// failure reason otherwise.
    /// </summary>
    public class PurchaseResut
    {
        public Purchasing.Product product;
        public Purchasing.PurchaseFailureReason? error;

        // コンストラクタ
        public PurchaseResut(Purchasing.Product product, Purchasing.PurchaseFailureReason? error = null)
        {
            this.product = product;
            this.error = error;
        }
    }

    // google playレシートの検証に用います
    private static readonly string PUBLIC_KEY =
    "YOUR_GOOGLE_PLAY_PUBLIC_KEY";

    // 状態
    static IAPManager instance;
    // インスペクターで定義した商品の情報。iOS Android設定の双方に同一の情報を必要とする。
    Purchasing.IStoreController controller = null;
    // 課金後のレシート情報
    string receipt = null;
    // 失敗した時のエラー内容
    string error = null;
    // 初期化完了時のコールバック
    Action<Purchasing.InitializationFailureReason?> onInitialized = null;
    // 商品を購入したときのコールバック
    Action<PurchaseResut> onFinishBuy = null;
    // 購入のリストアを試みた時のコールバック
    Action<bool> onFinishRestore = null;

    void Awake()
    {
        // A second manager returns here, so the first one stays the instance that receives store
        // events.
        if (instance != null) return;
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// 購入機能を初期化する
    /// </summary>
	public static void Initialize(List<ShopProduct> products, Action<Purchasing.InitializationFailureReason?> onInitialized, Action<PurchaseResut> onFinishBuy = null, Action<bool> onFinishRestore = null)
	{
		// Does nothing before Awake has set the instance.
		if (instance == null) return;
        // Callbacks are replaced rather than added, so only the latest caller of Initialize is
        // notified.
        instance.error = null;
        instance.onInitialized = onInitialized;
        instance.onFinishBuy = onFinishBuy;
        instance.onFinishRestore = onFinishRestore;

        // PurchasingModuleを入れたConfigurationBuilderにproductの情報を渡す。この時は,productIDと消費型のみ
        var builder = Purchasing.ConfigurationBuilder.Instance(Purchasing.StandardPurchasingModule.Instance());
        foreach (var product in products)
        {
            // Products without an id are skipped rather than registered.
            if (string.IsNullOrEmpty(product.id)) continue;
            builder.AddProduct(product.id, product.type);
        }

        //Console領域用にGoogle Playライセンスキーを登録
        var google = builder.Configure<Purchasing.IGooglePlayConfiguration>();
        google.SetPublicKey(PUBLIC_KEY);

        // Unity IAP の初期化開始。OnInitialized,OnInitializeFailedのいずれかが帰ってくる。
        Purchasing.UnityPurchasing.Initialize(instance, builder);
    }

    // Dispose
    public static void Dispose()
    {
        // Only the callbacks are dropped; the controller, the last receipt and the last error
        // stay.
        instance.onInitialized = null;
        instance.onFinishBuy = null;
        instance.onFinishRestore = null;
    }


	/// <summary>
	/// 購入申請
	/// </summary>
	public static void Buy(string productId, string payload)
	{
		// Clearing the old error first lets GetLasetError report only this purchase's failure.
		instance.error = null;
		// 購入申請
		instance.controller.InitiatePurchase(productId, payload);
	}

    /// <summary>
    /// 最後に購入したアイテムのレシート（領収書）
    /// </summary>
    public static string GetLastReceipt()
    {
        return instance.receipt;
    }

    /// <summary>
    /// 最後に購入したアイテムのエラー
    /// </summary>
    public static string GetLasetError()
    {
        return instance.error;
    }

    /// <summary>
    /// 初期化成功
    /// </summary>
	public void OnInitialized(Purchasing.IStoreController controller, Purchasing.IExtensionProvider extensions)
	{
        // A restore is attempted only on the first successful initialization, when no controller
        // was stored yet; later ones just replace the controller.
        bool needRestore = this.controller == null;
		this.controller = controller;

		// 初期化済み商品一覧（＝購入可能商品）のログを出しておく
		foreach (var item in controller.products.all)
		{
            Debug.Log("[" + item.metadata.localizedTitle + "] receipt : " + (item.receipt != null) + ", transactionID : " + item.transactionID);
		}
        
        if (needRestore && onFinishRestore != null)
		{
            // The restore goes through the Apple extension, and its result is passed to
            // onFinishRestore.
            extensions.GetExtension<UnityEngine.Purchasing.IAppleExtensions>().RestoreTransactions((bool result) =>
            {
                Debug.Log("[IAPManager] RestoreTransactions() result : " + result);
                onFinishRestore(result);
            });
		}
		// null here means success; OnInitializeFailed passes the reason instead.
		if (onInitialized != null) onInitialized(null);
    }

	public static Purchasing.Product[] GetProducts()
	{
		// Until initialization succeeds there is no controller, so null is returned.
		if (instance.controller == null) return null;
		return instance.controller.products.all;
	}

	public static Purchasing.Product GetProduct(string id)
	{
		if (instance.controller == null) return null;
		return instance.controller.products.WithID(id);
	}

    /// <summary>
    /// 初期化失敗
    /// 課金用のproductId間違っているとここ
    /// </summary>
    public void OnInitializeFailed(Purchasing.InitializationFailureReason error)
    {
        Debug.Log("[IAPManager] OnInitializeFailed : " + error);
        if (onInitialized != null) onInitialized(error);
    }

    /// <summary>
    /// 購入成功。 完了処理をする関数
    /// </summary>
    public Purchasing.PurchaseProcessingResult ProcessPurchase(Purchasing.PurchaseEventArgs e)
    {
        // レシート保存
        this.receipt = e.purchasedProduct.receipt;
        // コールバック
		if (onFinishBuy != null) onFinishBuy(new PurchaseResut(e.purchasedProduct));
        // Returning Pending tells Unity IAP the purchase is not finished; it stays unconfirmed,
        // and can be delivered again, until ConfirmPendingPurchase is called for it.
        return Purchasing.PurchaseProcessingResult.Pending;
    }

    /// <summary>
    /// 購入失敗
    /// 購入画面が開いた後、購入する前にキャンセルしたとき
    /// </summary>
    public void OnPurchaseFailed(Purchasing.Product i, Purchasing.PurchaseFailureReason p)
    {
        // The message is kept for GetLasetError and also logged, while the product and reason go
        // to onFinishBuy.
        error = string.Format("[IAPManager] OnPurchaseFailed : {0} - {1}", i.definition.storeSpecificId, p);
        Debug.Log(error);
		if (onFinishBuy != null) onFinishBuy(new PurchaseResut(i, p));
    }

    /// <summary>
    /// 課金の確定
    /// </summary>
    public static void ConfirmPendingPurchase(string id)
    {
        if (instance.controller == null) return;
        // Looks the product up by id through GetProduct and hands it back to the store as
        // completed.
        instance.controller.ConfirmPendingPurchase(GetProduct(id));
    }
}
