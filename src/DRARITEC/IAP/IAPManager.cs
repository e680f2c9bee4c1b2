/*
 * A single persistent MonoBehaviour wraps Unity IAP. Init builds the product wrappers, picks
 * per-platform purchase storage and starts store initialization. The IStoreListener callbacks then
 * link store products, sync stored state and report results through events. A purchase runs
 * LaunchPurchase, a validator ping, the store purchase, and then ProcessPurchase, which validates
 * asynchronously and confirms the pending transaction only after validation succeeds. Restores go
 * through the Apple extensions and a PurchaseRestorer that, while set, receives validation results
 * in place of the failure event; a native iOS callback reports queued payments as a
 * parental-control request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using AOT;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using ProductType = DRARITEC.IAP.ProductType;

// ReSharper disable Unity.PerformanceCriticalCodeInvocation

namespace DRARITEC.IAP
{
    internal class IAPManager : MonoBehaviour, IStoreListener, IIAPManager
    {
        #region Events
        
        public event Action InitSucceeded;
        public event Action InitFailed;
        public event Action<IProduct> PurchaseSucceeded;
        public event Action<IProduct> PurchaseFailed;
        public event Action<IProduct> PurchaseCanceled;
        public event Action RestoreSucceeded;
        public event Action RestoreFailed;
        /// <summary>
        /// Raised with true by the native queued-payments callback, but only while no purchase is
        /// running.
        /// </summary>
        public event Action<bool> NeedParentalControl;
        
        #endregion
        
        #region Props

        public bool Inited { get; private set; }
        /// <summary>
        /// Set by LaunchPurchase and cleared on a failed ping, a store failure, or when validation
        /// of a processed purchase finishes.
        /// </summary>
        public bool PurchaseInProgress { get; private set; }
        /// <summary>
        /// True from RestorePurchases until OnTransactionsRestored clears the restorer field.
        /// </summary>
        public bool RestoreInProgress => _restorer != null;
        
        #endregion

        #region Private props

        /// <summary>
        /// Backing field for Instance; also read by the static native callback.
        /// </summary>
        private static IAPManager _instance;

        // Unity IAP objects 
        private IStoreController _storeController;
        private IAppleExtensions _appleExtensions;

        private PurchaseValidator _validator;
        private PurchaseRestorer _restorer;
        
        // All available products
        private Dictionary<string, ProductWrapper> _products;
        
        /// <summary>
        /// Chosen in Init by runtime platform: the iOS storage on iPhone and the Android storage
        /// everywhere else, editor included.
        /// </summary>
        private IPurchaseStorage _storage;
        private ITimeProvider _timeProvider;
        #endregion

        /// <summary>
        /// Lazily creates a GameObject carrying the manager on first access, so even the native
        /// callback's read of Instance may create it.
        /// </summary>
        public static IIAPManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    var gameObj = new GameObject("IAPManager");
                    _instance = gameObj.AddComponent<IAPManager>();
                }

                return _instance;
            }
        }
        
        // _______
        // iOS
        // _______
        [DllImport("__Internal", EntryPoint = "__qp_setQueuedPaymentsCallback")]
        private static extern void __qp_setQueuedPaymentsCallback(QueuedPaymentsCallback handler);

        /// <summary>
        /// Native entry points are resolved from code linked into the iOS player ("__Internal").
        /// </summary>
        [DllImport("__Internal", EntryPoint = "__qp_continueQueuedPayments")]
        private static extern void __qp_continueQueuedPayments();

        [DllImport("__Internal", EntryPoint = "__qp_hasQueuedPayments")]
        private static extern bool __qp_hasQueuedPayments();

        [DllImport("__Internal", EntryPoint = "__qp_cancelQueuedPayments")]
        private static extern void __qp_cancelQueuedPayments();

        /// <summary>
        /// Asks the native side whether payments are waiting in the queue.
        /// </summary>
        public bool HasQueuedPurchases()
        {
            return __qp_hasQueuedPayments();
        }

        #region Class Life Cycle

        public static bool IsInstanceAlive() {
            return _instance != null;
        }
        
        /// <summary>
        /// Keeps the manager across scene loads so store callbacks still reach a live listener.
        /// </summary>
        public void Awake() {
            DontDestroyOnLoad(this);
        }
        
        #endregion

        #region IIAPManager

        /// <summary>
        /// Must run before any purchase or restore; the store result arrives later in OnInitialized
        /// or OnInitializeFailed, which set or leave unset Inited.
        /// </summary>
        public void Init(string validationAppId, ITimeProvider timeProvider, params ProductInfo[] productInfos)
        {
            _validator = new PurchaseValidator(validationAppId);
            _timeProvider = timeProvider;
            // Storage has to exist before CreateProducts, which calls its Init.
            _storage = Application.platform == RuntimePlatform.IPhonePlayer ? (IPurchaseStorage)new IosPurchaseStorage() : new AndroidPurchaseStorage();
            
            CreateProducts(productInfos);
            
            var module = StandardPurchasingModule.Instance();
            var builder = ConfigurationBuilder.Instance(module);
            
            // Debug builds use the mock billing system in the Microsoft store configuration.
            builder.Configure<IMicrosoftConfiguration>().useMockBillingSystem = Debug.isDebugBuild;
            // android
            var googlePlayTangle = System.Convert.ToBase64String(GooglePlayTangle.Data());
            // Hands the bundled Google Play key data, base64-encoded, to the Google Play
            // configuration.
            builder.Configure<IGooglePlayConfiguration>().SetPublicKey(googlePlayTangle);
            
            // Definitions come from the same ProductInfo list as the wrappers, so store ids match
            // the dictionary keys.
            builder.AddProducts(productInfos.Select(p => p.ToProductDefinition()));
            
            UnityPurchasing.Initialize(this, builder);
        }

        public void ContinueTransaction() {
        }

        public void CancelTransaction() {
        }
        
        #endregion

        #region Private methods

        /// <summary>
        /// Rebuilds the id-to-wrapper map, lets the storage load initial purchase state, then logs
        /// each product's state.
        /// </summary>
        private void CreateProducts(ProductInfo[] productInfos)
        {
            Debug.Log("[IAP] Creating products...");
            _products = new Dictionary<string, ProductWrapper>();
            foreach (var productInfo in productInfos)
            {
                var wrapper = new ProductWrapper(productInfo);
                // Dictionary.Add throws ArgumentException if two ProductInfo entries share an id.
                _products.Add(wrapper.Id, wrapper);
            }
            _storage.Init(_timeProvider, _products.Values);
            var productsStr = new StringBuilder();
            foreach (var pair in _products)
            {
                productsStr.AppendLine($"Id: {pair.Value.Id}. Purchased: {pair.Value.IsPurchased}");
            }
            Debug.Log($"[IAP] Products: {Environment.NewLine}{productsStr}");
        }

        /// <summary>
        /// Throws IAPException if not initialized, a purchase is running, or the product refuses
        /// purchase; otherwise the outcome arrives later through events.
        /// </summary>
        public void LaunchPurchase(IProduct product)
        {
            Debug.Log($"[IAP] Starting purchase product {product}");
            if (!Inited)
            {
                throw new IAPException("IAP is not initialized");
            }

            if (PurchaseInProgress)
            {
                throw new IAPException("Purchase already in progress");
            }

            if (!product.CanBePurchased)
            {
                throw new IAPException("Product can't be purchased");
            }
            
            // Throws InvalidCastException for IProduct instances not created by this manager.
            var wrapper = (ProductWrapper) product;
            // Set before the asynchronous ping, so a second call during the ping already throws.
            PurchaseInProgress = true;
            
            Debug.Log($"[IAP] Initiating purchase for {wrapper.Id}...");
            _validator.Ping((success) =>
            {
                if (success)
                {
                    // The store answers through ProcessPurchase or OnPurchaseFailed, which clear
                    // PurchaseInProgress.
                    _storeController.InitiatePurchase(wrapper.Product);
                }
                else
                {
                    PurchaseInProgress = false;
                    PurchaseFailed?.Invoke(wrapper);
                }
            });
        }

        /// <summary>
        /// Throws IAPException if not initialized or a restore is already running; the result comes
        /// as RestoreSucceeded or RestoreFailed.
        /// </summary>
        public void RestorePurchases()
        {
            if (!Inited)
            {
                throw new IAPException("IAP is not initialized");
            }

            if (RestoreInProgress)
            {
                throw new IAPException("Restore already in progress");
            }
            
            Debug.Log("[IAP] Restoring purchases...");
            _restorer = new PurchaseRestorer();
            _restorer.RestoreFinsihed += OnTransactionsRestored;
            // Store completion goes to the restorer; this manager learns the outcome through its
            // RestoreFinsihed event.
            _appleExtensions.RestoreTransactions(_restorer.OnTransactionsRestored);
        }

        /// <summary>
        /// Returns the live wrappers, so purchase flags seen by callers change as storage updates
        /// them.
        /// </summary>
        public IEnumerable<IProduct> GetProducts()
        {
            return _products.Values.Cast<IProduct>();
        }

        #endregion

        #region IStoreListener

        /// <summary>
        /// Store products are attached to wrappers by id before storage sync, so sync and
        /// revalidation see linked products.
        /// </summary>
        void IStoreListener.OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            Debug.Log("[IAP] IAP initialized successfully");
            _storeController = controller;
            _appleExtensions = extensions.GetExtension<IAppleExtensions>();
            _appleExtensions.RegisterPurchaseDeferredListener(OnDeferred);

            var uProducts = controller.products;
            foreach (var uProd in uProducts.all)
            {
                var wrapper = GetProductWrapperById(uProd.definition.id);
                if (wrapper != null)
                {
                    // Store products without a matching wrapper are only logged, not added.
                    wrapper.Product = uProd;
                }
                else
                {
                    Debug.LogError($"[IAP] Product definition not found for product \"{uProd.definition.id}\"");
                }
            }
            _storage.SyncPurchaseState();
            
            // Inited is set before InitSucceeded so handlers may call LaunchPurchase or
            // RestorePurchases at once.
            Inited = true;
            InitSucceeded?.Invoke();
            
            RevalidateProductsIfNeeded();
            Debug.Log("[IAP] IAP initialization finished");
        }

        /// <summary>
        /// Validates products that carry a store receipt while storage still reports them not
        /// purchased, then treats each success like a completed purchase.
        /// </summary>
        private void RevalidateProductsIfNeeded() {
            Debug.Log("[IAP] Revalidating products");
            foreach (var pair in _products) {
                var wrapper = pair.Value;
                if (!wrapper.Product.hasReceipt || wrapper.IsPurchased) {
                    Debug.Log($"[IAP] Skip revalidating product {wrapper.Id}");
                    continue;
                }
                Debug.Log($"[IAP] Revalidating product {wrapper.Id}");
                _validator.ValidatePurchase(wrapper, (success) => {
                    if (success) {
			            _storage.ProductPurchased(wrapper);
			            try {
				            if (PurchaseSucceeded != null) {
					            Debug.Log($"[IAP] Notify purchase succeeded: {wrapper.Id}");
					            PurchaseSucceeded(wrapper);
				            } else {
					            Debug.LogError($"[IAP] ********* PurchaseSucceeded callback not set!!! ********* {wrapper.Id}");
				            } 
			            } catch (Exception e) {
				            Debug.LogError($"[IAP] Exception in client code: {e}");
				            // Returning here skips ConfirmPendingPurchase and consumption, so the
				            // transaction stays pending in the store.
				            return;
			            }
			            _storeController.ConfirmPendingPurchase(wrapper.Product);
			            if (wrapper.ProductType == ProductType.Consumable) {
				            _storage.ProductConsumed(wrapper);
			            }
		            }
                });
            }
        }

        /// <summary>
        /// Inited stays false, so later purchase and restore calls keep throwing.
        /// </summary>
        void IStoreListener.OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.Log("[IAP] Billing failed to initialize!");
            switch (error)
            {
                case InitializationFailureReason.AppNotKnown:
                    Debug.LogError("[IAP] Is your App correctly uploaded on the relevant publisher console?");
                    break;
                case InitializationFailureReason.PurchasingUnavailable:
                    Debug.Log("[IAP] Billing disabled!");
                    break;
                case InitializationFailureReason.NoProductsAvailable:
                    Debug.Log("[IAP] No products available for purchase!");
                    break;
            }
            
            InitFailed?.Invoke();
        }

        /// <summary>
        /// Returns Pending so the store keeps the transaction until validation confirms it; unknown
        /// ids are completed at once.
        /// </summary>
        PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs args) {
            var uProduct = args.purchasedProduct;
            var productId = uProduct.definition.id;

            Debug.Log($"[IAP] Process purchase: {productId}. Has receipt: {uProduct.hasReceipt}. Available to purchase: {uProduct.availableToPurchase}");
            
            var product = GetProductWrapperById(productId);

            if (product == null) {
                Debug.Log($"[IAP] Unknown product: {productId}");
                // Products not in the map are confirmed immediately so the store stops
                // redelivering them.
                _storeController.ConfirmPendingPurchase(uProduct);
                return PurchaseProcessingResult.Complete;    // non of out products
            }
            
            // During a restore, the restorer tracks each product whose validation is running.
            _restorer?.PurchaseValidationStarted(product);

            _validator.ValidatePurchase(product, (success) => {
                if (success) {
                    _storage.ProductPurchased(product);
                    try {
                        if (PurchaseSucceeded != null) {
                            Debug.Log($"[IAP] Notify purchase succeeded: {product.Id}");
                            PurchaseSucceeded(product);
                        } else {
                            Debug.LogError($"[IAP] ********* PurchaseSucceeded callback not set!!! ********* {product.Id}");
                        }
                    } catch (Exception e) {
                        // Unlike revalidation, a handler exception here still lets confirmation
                        // and consumption run.
                        Debug.LogError($"[IAP] Exception in client code: {e}");
                    }
                    
                    // Confirmation happens only after successful validation; a failed validation
                    // leaves the transaction pending.
                    _storeController.ConfirmPendingPurchase(product.Product);
                    if (product.ProductType == ProductType.Consumable) {
                        _storage.ProductConsumed(product);
                    }
                } else if (_restorer == null) {
                    PurchaseFailed?.Invoke(product);
                }

                PurchaseInProgress = false;
                
                _restorer?.PurchaseValidationFinished(product, success);
            });

            return PurchaseProcessingResult.Pending;
        }

        /// <summary>
        /// Clears PurchaseInProgress even for unknown ids, then maps UserCancelled to
        /// PurchaseCanceled, DuplicateTransaction to PurchaseSucceeded, and everything else to
        /// PurchaseFailed.
        /// </summary>
        void IStoreListener.OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            Debug.LogWarning($"[IAP] Purchase failed: {product.definition.id}. Reason: {failureReason}");
            
            var wrapper = GetProductWrapperById(product.definition.id);
            PurchaseInProgress = false;

            if (wrapper == null)
            {
                Debug.LogError($"[IAP] Unknown product: {product.definition.id}");
                return;
            }

            switch (failureReason) {
                case PurchaseFailureReason.UserCancelled:
                    PurchaseCanceled?.Invoke(wrapper);
                    break;
                case PurchaseFailureReason.DuplicateTransaction:
                    Debug.LogWarning($"[IAP] Purchase is {failureReason}");
                    // A duplicate transaction raises success without updating storage.
                    PurchaseSucceeded?.Invoke(wrapper);
                    break;
                default:
                    PurchaseFailed?.Invoke(wrapper);
                    break;
            }
        }
        
        #endregion
        
        /// <summary>
        /// Returns null for ids that were not in the ProductInfo list.
        /// </summary>
        private ProductWrapper GetProductWrapperById(string id) {
            return _products.TryGetValue(id, out var wrapper) ? wrapper : null;
        }

        /// <summary>
        /// Deferred purchases are only logged; PurchaseInProgress stays set.
        /// </summary>
        private void OnDeferred(Product item)
        {
            Debug.Log($"[IAP] Purchase deferred: {item.definition.id}");
        }

        /// <summary>
        /// The field is cleared before the events fire, so their handlers can start a new restore.
        /// </summary>
        private void OnTransactionsRestored(bool success) {
            _restorer.RestoreFinsihed -= OnTransactionsRestored;
            _restorer = null;

            if (success)
            {
                Debug.Log("[IAP] Transactions restored successfully");
                RestoreSucceeded?.Invoke();
            }
            else
            {
                Debug.Log("[IAP] Restore transactions failed");
                RestoreFailed?.Invoke();
            }
        }

        /// <summary>
        /// Native code calls it, so it is static and marked for AOT marshalling; it reaches the
        /// manager through Instance.
        /// </summary>
        [MonoPInvokeCallback(typeof(QueuedPaymentsCallback))]
        private static void QueuedPaymentsHandler() {
            Debug.Log("[IAP] Queued payments found!");
            
            var manager = (IAPManager) Instance;
            
            if (manager.PurchaseInProgress) { // already working with one purchase
                return;
            }
            
            manager.NeedParentalControl?.Invoke(true);
        }
    }
}
