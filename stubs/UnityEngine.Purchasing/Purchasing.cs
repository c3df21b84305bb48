// Stand-in for Unity IAP (Unity is not available here); compile-only: it never initialises or sells anything.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IExtensionProvider { }

    public class Product { public string receipt { get; } }
    /// <summary>
    /// Always empty here, while Unity lists every configured product.
    /// </summary>
    public class ProductCollection { public Product[] all { get; } = new Product[0]; }
    public class PurchaseEventArgs { public Product purchasedProduct { get; } }

    public enum ProductType { NonConsumable }
    public enum PurchaseProcessingResult { Pending }
    public enum PurchaseFailureReason { DuplicateTransaction }
    public enum InitializationFailureReason { }

    public class IDs : IEnumerable
    {
        readonly List<string> ids = new List<string>();
        /// <summary>
        /// The store names are dropped here; Unity's IDs maps this ID to each named store.
        /// </summary>
        public void Add(string id, params string[] stores) => ids.Add(id);
        public IEnumerator GetEnumerator() => ids.GetEnumerator();
    }

    public class ConfigurationBuilder
    {
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();
        /// <summary>
        /// Nothing is recorded here, unlike Unity, where each call adds a product definition to the
        /// configuration.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs) => this;
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public static class UnityPurchasing
    {
        // No store exists here: never reports success (nor failure).
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) { }
    }

    public static class AppleAppStore { public const string Name = "AppleAppStore"; }
    public static class MacAppStore { public const string Name = "MacAppStore"; }
    public static class GooglePlay { public const string Name = "GooglePlay"; }
    public static class WinRT { public const string Name = "WinRT"; }
}

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule { }
}

namespace UnityEngine.Purchasing.Security
{
    internal static class SecurityNamespace { }
}

namespace UnityEngine.Purchasing.MiniJSON
{
    internal static class MiniJSONNamespace { }
}
