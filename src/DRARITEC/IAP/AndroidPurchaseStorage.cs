using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DRARITEC.IAP
{
    /// <summary>
    /// Purchased state outside iOS: a validated purchase is kept in PlayerPrefs and holds while the
    /// store still has the product's receipt.
    /// </summary>
    internal class AndroidPurchaseStorage : IPurchaseStorage
    {
        private List<ProductWrapper> _products;

        public void Init(ITimeProvider timeProvider, IEnumerable<ProductWrapper> products)
        {
            _products = products.ToList();
            SyncPurchaseState();
        }

        /// <summary>
        /// Before the store has answered, the kept state alone counts.
        /// </summary>
        public void SyncPurchaseState()
        {
            foreach (var product in _products)
            {
                bool kept = PlayerPrefs.GetInt(Key(product), 0) == 1;
                product.IsPurchased = kept && (product.Product == null || product.Product.hasReceipt);
            }
        }

        public void ProductPurchased(ProductWrapper product)
        {
            product.IsPurchased = true;
            PlayerPrefs.SetInt(Key(product), 1);
            PlayerPrefs.Save();
        }

        public void ProductConsumed(ProductWrapper product)
        {
            if (product.ProductType != ProductType.Consumable)
            {
                Debug.LogError($"[IAP] Product {product.Id} is not consumable and can't be consumed");
                return;
            }
            product.IsPurchased = false;
            PlayerPrefs.DeleteKey(Key(product));
            PlayerPrefs.Save();
        }

        private static string Key(ProductWrapper product)
        {
            return "IAP_" + product.Id;
        }
    }
}
