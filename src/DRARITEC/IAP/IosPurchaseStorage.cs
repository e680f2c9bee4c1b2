/*
 * Tracks iOS purchase state from the app receipt. The receipt is read through the Apple
 * configuration, validated with AppleValidator, and its in-app receipts are cached. Sync then sets
 * non-consumables as purchased when any receipt exists and subscriptions when one has not yet
 * expired, measured against the injected time provider. Consumables are left alone by sync: they
 * turn on in ProductPurchased and off in ProductConsumed. IAPManager calls Init once with its
 * wrappers, then SyncPurchaseState after store initialization.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace DRARITEC.IAP
{
    internal class IosPurchaseStorage : IPurchaseStorage
    {
        // receipts info
        private AppleInAppPurchaseReceipt[] _productReceipts;

        // all products
        private List<ProductWrapper> _products;
        private ITimeProvider _timeProvider;

        /// <summary>
        /// Keeps its own copy of the product list and derives state from the receipt at once.
        /// </summary>
        public void Init(ITimeProvider timeProvider, IEnumerable<ProductWrapper> products)
        {
            _timeProvider = timeProvider;
            _products = products.ToList();
            SyncPurchaseState();
        }

        public void SyncPurchaseState()
        {
            UpdateProductReceipts();

            foreach (var product in _products)
            {
                if (product.ProductType == ProductType.NonConsumable)
                {
                    // Any receipt entry with the id counts, so a refunded or repeated purchase
                    // still shows as purchased.
                    product.IsPurchased = HasReceipt(product.Id);
                }
                else if(product.ProductType != ProductType.Consumable) // subscription
                {
                    // Any type other than consumable or non-consumable is handled as a
                    // subscription.
                    product.IsPurchased = IsSubscriptionValid(product.Id);
                }
            }
        }

        public void ProductPurchased(ProductWrapper product) {
            if (product.ProductType == ProductType.Consumable || product.ProductType == ProductType.NonConsumable) {
                product.IsPurchased = true;
            } else {
                // Subscriptions are re-checked against expiry rather than forced to true.
                product.IsPurchased = IsSubscriptionValid(product.Id);
            }
        }

        public void ProductConsumed(ProductWrapper product)
        {
            if (product.ProductType == ProductType.Consumable)
            {
                product.IsPurchased = false;
            }
            else
            {
                Debug.LogError($"[IAP] Product {product.Id} is not consumable and can't be consumed");
            }
        }

        /// <summary>
        /// On any failure, such as a missing or invalid receipt, the previous array is kept; it
        /// stays null if no read has ever succeeded.
        /// </summary>
        private void UpdateProductReceipts()
        {
            try
            {
                var localBuilder = ConfigurationBuilder.Instance(
                    StandardPurchasingModule.Instance()
                );
                var apple = localBuilder.Configure<IAppleConfiguration>();
                var receiptData = System.Convert.FromBase64String(apple.appReceipt);
                var receipt = new AppleValidator(AppleTangle.Data()).Validate(receiptData);
                _productReceipts = receipt.inAppPurchaseReceipts;
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning($"[IAP] Can't update product receipts: {ex}");
            }
        }

        /// <summary>
        /// Returns false, with a warning, when receipts were never loaded.
        /// </summary>
        private bool HasReceipt(string storeId)
        {
            if (_productReceipts != null)
            {
                foreach (var receipt in _productReceipts)
                {
                    if (receipt.productID == storeId)
                    {
                        return true;
                    }
                }
            }

            Debug.LogWarning($"[IAP] Receipt for product {storeId} was not found");
            return false;
        }

        private bool IsSubscriptionValid(string storeId)
        {
            // Re-reads the receipt on every call, so a just-finished purchase is included.
            UpdateProductReceipts();

            if (_productReceipts != null)
            {
                foreach (var receipt in _productReceipts)
                {
                    if (receipt.productID != storeId) continue;
                    // Valid if any receipt for the id expires later than now; for example, expiry
                    // at 12:00 UTC with now at 11:59 returns true, and at 12:00 returns false.
                    if (receipt.subscriptionExpirationDate > _timeProvider.GetUtcNow())
                    {
                        Debug.Log($"[IAP] Subscription {storeId} is valid");
                        return true;
                    }
                }
            }

            Debug.LogWarning($"[IAP] Valid receipt for subscription {storeId} not found");
            return false;
        }
    }
}
