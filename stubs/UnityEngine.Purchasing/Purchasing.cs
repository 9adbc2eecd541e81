// Stand-in for the Unity IAP store (the UnityEngine.Purchasing types the project does not hold):
// it initializes with the products the builder names (no prices), answers every purchase as
// cancelled, and pays only when a test sets StoreStandIn.Pays. Answers come on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension {
  public interface IPurchasingModule { }
}

namespace UnityEngine.Purchasing {
  public enum ProductType { Consumable }
  public enum InitializationFailureReason { PurchasingUnavailable }
  public enum PurchaseFailureReason { PurchasingUnavailable, ProductUnavailable, UserCancelled, PaymentDeclined }
  public enum PurchaseProcessingResult { Complete, Pending }

  public interface IStoreListener {
    void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    void OnInitializeFailed(InitializationFailureReason error);
    PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
    void OnPurchaseFailed(Product i, PurchaseFailureReason p);
  }
  public interface IStoreController {
    ProductCollection products { get; }
    void InitiatePurchase(string productId, string payload);
    void ConfirmPendingPurchase(Product product);
  }
  public interface IStoreExtension { }
  public interface IAppleExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }
  public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }
  public interface IStoreConfiguration { }
  public interface IGooglePlayConfiguration : IStoreConfiguration { void SetPublicKey(string key); }

  public class ProductDefinition {
    public string id { get; internal set; }
    public string storeSpecificId { get; internal set; }
  }
  public class ProductMetadata {
    public string localizedTitle { get { return ""; } }
    public string isoCurrencyCode { get { return ""; } }
    public decimal localizedPrice { get { return 0m; } }
  }
  public class Product {
    internal Product(string id) { definition = new ProductDefinition { id = id, storeSpecificId = id }; }
    public ProductDefinition definition { get; }
    public ProductMetadata metadata { get; } = new ProductMetadata();
    public string receipt { get; internal set; }
    public string transactionID { get; internal set; }
  }
  public class ProductCollection {
    internal ProductCollection(Product[] all) { this.all = all; }
    public Product[] all { get; }
    public Product WithID(string id) { return Array.Find(all, p => p.definition.id == id); }
  }
  public class PurchaseEventArgs {
    internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
    public Product purchasedProduct { get; }
  }

  public class IDs {
    public void Add(string id, params string[] stores) { }
  }
  public class StoreID { public string store, id; }
  public class ProductCatalogItem {
    public string id;
    public ProductType type;
    public ICollection<StoreID> allStoreIDs = new List<StoreID>();
  }
  public class ProductCatalog {
    public ICollection<ProductCatalogItem> allProducts { get; } = new List<ProductCatalogItem>();
  }

  public class StandardPurchasingModule : IPurchasingModule {
    public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
  }

  public class ConfigurationBuilder {
    internal readonly List<string> ids = new List<string>();
    public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }
    public ConfigurationBuilder AddProduct(string id, ProductType type) { if (!ids.Contains(id)) ids.Add(id); return this; }
    public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs) { return AddProduct(id, type); }
    public T Configure<T>() where T : IStoreConfiguration { return (T)(object)new Store(null, this); }
  }

  /// <summary>Test control of the stand-in store: while Pays is true, a purchase is paid.</summary>
  public static class StoreStandIn {
    public static bool Pays { get; set; }
  }

  public static class UnityPurchasing {
    public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) {
      var store = new Store(listener, builder);
      StoreRunner.Later(() => {
        listener.OnInitialized(store, store);
        foreach (var p in store.products.all) if (p.receipt != null) store.Deliver(p);
      });
    }
  }

  sealed class Store : IStoreController, IExtensionProvider, IAppleExtensions, IGooglePlayConfiguration {
    static readonly Dictionary<string, (string receipt, string transaction)> pending = new Dictionary<string, (string, string)>();
    readonly IStoreListener listener;
    public ProductCollection products { get; }

    internal Store(IStoreListener listener, ConfigurationBuilder builder) {
      this.listener = listener;
      products = new ProductCollection(builder.ids.ConvertAll(id => {
        var p = new Product(id);
        if (pending.TryGetValue(id, out var paid)) { p.receipt = paid.receipt; p.transactionID = paid.transaction; }
        return p;
      }).ToArray());
    }

    public void InitiatePurchase(string productId, string payload) {
      var product = products.WithID(productId);
      StoreRunner.Later(() => {
        if (product == null) listener.OnPurchaseFailed(new Product(productId), PurchaseFailureReason.ProductUnavailable);
        else if (!StoreStandIn.Pays) listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
        else {
          product.transactionID = Guid.NewGuid().ToString("N");
          product.receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"" + productId + "\"}";
          pending[productId] = (product.receipt, product.transactionID);
          Deliver(product);
        }
      });
    }

    internal void Deliver(Product product) {
      if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete) pending.Remove(product.definition.id);
    }

    public void ConfirmPendingPurchase(Product product) { if (product != null) pending.Remove(product.definition.id); }
    public T GetExtension<T>() where T : IStoreExtension { return (T)(object)this; }
    public void RestoreTransactions(Action<bool> callback) { StoreRunner.Later(() => callback(true)); }
    public void SetPublicKey(string key) { }
  }

  /// <summary>Runs the store's answers on a later frame, as the real store calls back.</summary>
  sealed class StoreRunner : MonoBehaviour {
    static StoreRunner instance;
    static readonly List<Action> queue = new List<Action>();

    internal static void Later(Action action) {
      if (!instance) {
        queue.Clear();
        var go = new GameObject("[Unity IAP]");
        DontDestroyOnLoad(go);
        instance = go.AddComponent<StoreRunner>();
      }
      queue.Add(action);
    }

    void Update() {
      var now = queue.ToArray();
      queue.Clear();
      foreach (var a in now) {
        try { a(); } catch (Exception e) { Debug.LogException(e); }
      }
    }
  }
}
