using System;
using System.Collections.Generic;
using System.Linq;
using DRARITEC.IAP;
using Newtonsoft.Json;
using UnityEngine;

namespace DRARITEC.InApp
{
    /// <summary>
    /// The game's side of in-app purchases: the products and the objects each unlocks come from
    /// Resources/Config/Products; Init starts IAPManager with them.
    /// </summary>
    public class InAppPurchaseManager
    {
        private readonly ProductsConfig _config;

        /// <summary>
        /// Raised after a purchase with the objects that the product unlocks; null when it failed or
        /// was cancelled.
        /// </summary>
        public event Action<string[]> OnPurchaseSuccessObjs;

        /// <summary>
        /// Raised with the product's id when a purchase succeeded, before OnPurchaseSuccessObjs.
        /// </summary>
        public event Action<string> OnPurchaseSuccessId;

        public InAppPurchaseManager()
        {
            _config = JsonConvert.DeserializeObject<ProductsConfig>(Resources.Load<TextAsset>("Config/Products").text);
        }

        /// <summary>
        /// Starts in-app purchases (the game's start calls it once).
        /// </summary>
        public void Init()
        {
            var iap = IAPManager.Instance;
            iap.PurchaseSucceeded += OnPurchaseSucceeded;
            iap.PurchaseFailed += OnPurchaseFailed;
            iap.PurchaseCanceled += OnPurchaseFailed;
            iap.Init(_config.ValidationAppId, new SystemTimeProvider(),
                _config.Products.Select(p => new ProductInfo(p.Id, p.Type)).ToArray());
        }

        public bool HasInternetConnection()
        {
            return Application.internetReachability != NetworkReachability.NotReachable;
        }

        /// <summary>
        /// Starts buying the product; false when the purchase can't start.
        /// </summary>
        public bool Purchase(string productId)
        {
            IProduct product = IAPManager.Instance.GetProducts().FirstOrDefault(p => p.Id == productId);
            if (product == null)
            {
                Debug.LogError("[IAP] Unknown product: " + productId);
                return false;
            }
            try
            {
                IAPManager.Instance.LaunchPurchase(product);
                return true;
            }
            catch (IAPException e)
            {
                Debug.LogWarning($"[IAP] Purchase of {productId} not started: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// The first product whose id contains the given part (e.g. "fullversion"), or null.
        /// </summary>
        public IProduct GetProduct(string id)
        {
            return IAPManager.Instance.GetProducts().FirstOrDefault(p => p.Id.Contains(id));
        }

        /// <summary>
        /// Id of the first product (the packs come before the full version) that unlocks the
        /// object; null for a free object.
        /// </summary>
        public string GetPurchaseIdendificator(string objectName)
        {
            ProductEntry entry = _config.Products.FirstOrDefault(p => p.Objects.Contains(objectName));
            return entry == null ? null : entry.Id;
        }

        /// <summary>
        /// A free object, or one that a purchased product unlocks.
        /// </summary>
        public bool IsPurchasableObjectAvailable(string objectName)
        {
            var owners = _config.Products.Where(p => p.Objects.Contains(objectName)).ToList();
            return owners.Count == 0 || IAPManager.Instance.GetProducts().Any(p => p.IsPurchased && owners.Any(o => o.Id == p.Id));
        }

        private void OnPurchaseSucceeded(IProduct product)
        {
            ProductEntry entry = _config.Products.First(p => p.Id == product.Id);
            if (OnPurchaseSuccessId != null)
            {
                OnPurchaseSuccessId(product.Id);
            }
            if (OnPurchaseSuccessObjs != null)
            {
                OnPurchaseSuccessObjs(entry.Objects);
            }
        }

        private void OnPurchaseFailed(IProduct product)
        {
            if (OnPurchaseSuccessObjs != null)
            {
                OnPurchaseSuccessObjs(null);
            }
        }

        private class ProductsConfig
        {
            public string ValidationAppId;
            public List<ProductEntry> Products;
        }

        private class ProductEntry
        {
            public string Id;
            public ProductType Type;
            public string[] Objects;
        }
    }
}
