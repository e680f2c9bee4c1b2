using UnityEngine.Purchasing;

namespace DRARITEC.IAP
{
    /// <summary>
    /// A product of the game with the store's product once the store has answered.
    /// </summary>
    internal class ProductWrapper : IProduct
    {
        public ProductWrapper(ProductInfo info)
        {
            Id = info.Id;
            ProductType = info.ProductType;
        }

        public string Id { get; private set; }

        public ProductType ProductType { get; private set; }

        public bool IsPurchased { get; set; }

        /// <summary>
        /// The store's product; null until the store is initialized.
        /// </summary>
        public Product Product { get; set; }

        public string LocalizedPrice
        {
            get { return Product == null ? null : Product.metadata.localizedPriceString; }
        }

        /// <summary>
        /// The store sells it, and it isn't owned already (a consumable can be bought again).
        /// </summary>
        public bool CanBePurchased
        {
            get { return Product != null && Product.availableToPurchase && (ProductType == ProductType.Consumable || !IsPurchased); }
        }

        public override string ToString()
        {
            return Id;
        }
    }
}
