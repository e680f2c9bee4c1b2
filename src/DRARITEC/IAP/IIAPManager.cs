using System;
using System.Collections.Generic;

namespace DRARITEC.IAP
{
    /// <summary>
    /// In-app purchases: products, purchase and restore, with their outcomes as events.
    /// </summary>
    public interface IIAPManager
    {
        event Action InitFailed;
        event Action<IProduct> PurchaseSucceeded;
        event Action<IProduct> PurchaseFailed;
        event Action<IProduct> PurchaseCanceled;
        event Action RestoreSucceeded;

        /// <summary>
        /// Makes the products and starts the store.
        /// </summary>
        void Init(string validationAppId, ITimeProvider timeProvider, params ProductInfo[] productInfos);

        /// <summary>
        /// Starts buying a product; throws <see cref="IAPException"/> when it can't start.
        /// </summary>
        void LaunchPurchase(IProduct product);

        void RestorePurchases();

        IEnumerable<IProduct> GetProducts();
    }
}
