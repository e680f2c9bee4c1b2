/*
 * Stores each product's purchased state. Init must come first because it receives the products;
 * the other calls then update their IsPurchased flags.
 */
using System.Collections.Generic;

namespace DRARITEC.IAP
{
    /// <summary>
    /// Keeps the products' purchased state.
    /// </summary>
    internal interface IPurchaseStorage
    {
        void Init(ITimeProvider timeProvider, IEnumerable<ProductWrapper> products);
        void SyncPurchaseState();
        void ProductPurchased(ProductWrapper product);
        /// <summary>
        /// The Android storage logs an error for a non-consumable product and leaves its state
        /// unchanged.
        /// </summary>
        void ProductConsumed(ProductWrapper product);
    }
}
