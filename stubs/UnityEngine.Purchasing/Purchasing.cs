// Stands in for Unity IAP (UnityEngine.Purchasing): a plain store that knows the builder's products and
// answers unpaid: products carry no receipt and a purchase fails, unless a test's own call sets the
// stand-in store otherwise. Every answer comes at once (synchronously), inside the call that asks:
// UnityPurchasing.Initialize calls OnInitialized / OnInitializeFailed, InitiatePurchase calls
// ProcessPurchase / OnPurchaseFailed, RestoreTransactions calls ProcessPurchase per owned product, then
// its callback. The stand-in's own switches (static, Engine.Reset puts them back to unpaid):
//   StandInStore.InitializeFailure = InitializationFailureReason.X   Initialize fails with that reason
//   StandInStore.NextPurchaseSucceeds = true                          the next purchase reaches ProcessPurchase
//   StandInStore.PurchaseReceipt = "<test's own string>"             the receipt a succeeding purchase gets
//   StandInStore.FailureReason = PurchaseFailureReason.UserCancelled   why a purchase fails (default PurchasingUnavailable)
//   StandInStore.Owned["id"] = "<test's own receipt>"                owned at Initialize (hasReceipt) and replayed by restore
//   StandInStore.RestoreSucceeds = false                             the restore callback's answer (default true)
//   StandInStore.Prices["id"] = "$1.99"                               metadata.localizedPriceString (default "")
//   StandInStore.AppReceipt                                           IAppleConfiguration.appReceipt (default null)
// Read-back: StandInStore.Purchases (ids asked to be bought), StandInStore.Confirmed (ids confirmed).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable = 0,
        UserCancelled = 4,
        DuplicateTransaction = 6
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
        }

        public string id { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
        }

        public ProductDefinition definition { get; }

        public bool availableToPurchase => true;

        public string receipt { get; internal set; }

        public bool hasReceipt => receipt != null;

        public ProductMetadata metadata =>
            new ProductMetadata(StandInStore.Prices.TryGetValue(definition.id, out var price) ? price : "");

        public override string ToString() => definition.id;
    }

    public class ProductMetadata
    {
        internal ProductMetadata(string price)
        {
            localizedPriceString = price;
        }

        public string localizedPriceString { get; }
    }

    public class ProductCollection
    {
        internal ProductCollection(Product[] all)
        {
            this.all = all;
        }

        public Product[] all { get; }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product)
        {
            purchasedProduct = product;
        }

        public Product purchasedProduct { get; }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreExtension
    {
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RegisterPurchaseDeferredListener(Action<Product> callback);
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IStoreConfiguration
    {
    }

    public interface IMicrosoftConfiguration : IStoreConfiguration
    {
        bool useMockBillingSystem { get; set; }
    }

    public interface IGooglePlayConfiguration : IStoreConfiguration
    {
        void SetPublicKey(string key);
    }

    public interface IAppleConfiguration : IStoreConfiguration
    {
        string appReceipt { get; }
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule Module = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance() => Module;
    }

    public class ConfigurationBuilder
    {
        private readonly StandInStore.Configuration _configuration = new StandInStore.Configuration();

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) =>
            new ConfigurationBuilder();

        public HashSet<ProductDefinition> products { get; } = new HashSet<ProductDefinition>();

        public T Configure<T>() where T : IStoreConfiguration => (T)(object)_configuration;

        public ConfigurationBuilder AddProducts(IEnumerable<ProductDefinition> definitions)
        {
            foreach (var d in definitions)
            {
                products.Add(d);
            }
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>Answers at once: OnInitialized with the builder's products, or OnInitializeFailed as the test set.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (StandInStore.InitializeFailure.HasValue)
            {
                listener.OnInitializeFailed(StandInStore.InitializeFailure.Value);
                return;
            }
            var store = new StandInStore(listener, builder.products);
            listener.OnInitialized(store, store);
        }
    }

    /// <summary>The stand-in store with its own static switches (see the top of this file).</summary>
    public class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        public static bool NextPurchaseSucceeds;
        public static string PurchaseReceipt;
        public static PurchaseFailureReason FailureReason = PurchaseFailureReason.PurchasingUnavailable;
        public static InitializationFailureReason? InitializeFailure;
        public static bool RestoreSucceeds = true;
        public static string AppReceipt;
        public static readonly Dictionary<string, string> Owned = new Dictionary<string, string>();
        public static readonly Dictionary<string, string> Prices = new Dictionary<string, string>();
        public static readonly List<string> Purchases = new List<string>();
        public static readonly List<string> Confirmed = new List<string>();

        private readonly IStoreListener _listener;

        internal StandInStore(IStoreListener listener, IEnumerable<ProductDefinition> definitions)
        {
            _listener = listener;
            products = new ProductCollection(definitions.Select(d => new Product(d)).ToArray());
            foreach (var p in products.all)
            {
                p.receipt = Owned.TryGetValue(p.definition.id, out var receipt) ? receipt : null;
            }
        }

        static StandInStore()
        {
            Engine.Resetting += Reset;
        }

        public static void Reset()
        {
            NextPurchaseSucceeds = false;
            PurchaseReceipt = null;
            FailureReason = PurchaseFailureReason.PurchasingUnavailable;
            InitializeFailure = null;
            RestoreSucceeds = true;
            AppReceipt = null;
            Owned.Clear();
            Prices.Clear();
            Purchases.Clear();
            Confirmed.Clear();
        }

        public ProductCollection products { get; }

        public void InitiatePurchase(Product product)
        {
            Purchases.Add(product.definition.id);
            if (!NextPurchaseSucceeds)
            {
                _listener.OnPurchaseFailed(product, FailureReason);
                return;
            }
            NextPurchaseSucceeds = false;
            product.receipt = PurchaseReceipt;
            _listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        public void ConfirmPendingPurchase(Product product) => Confirmed.Add(product.definition.id);

        public T GetExtension<T>() where T : IStoreExtension => this is T t ? t : default(T);

        public void RegisterPurchaseDeferredListener(Action<Product> callback)
        {
        }

        /// <summary>Replays the owned products through ProcessPurchase (when it succeeds), then answers RestoreSucceeds.</summary>
        public void RestoreTransactions(Action<bool> callback)
        {
            if (RestoreSucceeds)
            {
                foreach (var p in products.all.Where(p => Owned.ContainsKey(p.definition.id)))
                {
                    p.receipt = Owned[p.definition.id];
                    _listener.ProcessPurchase(new PurchaseEventArgs(p));
                }
            }
            callback(RestoreSucceeds);
        }

        internal class Configuration : IMicrosoftConfiguration, IGooglePlayConfiguration, IAppleConfiguration
        {
            public bool useMockBillingSystem { get; set; }

            public void SetPublicKey(string key)
            {
            }

            public string appReceipt => AppReceipt;
        }
    }
}
