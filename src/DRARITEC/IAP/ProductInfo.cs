/*
 * Describes a product by id and type and turns it into a Unity IAP ProductDefinition. IAPManager
 * builds both its wrappers and the store configuration from the same list.
 */
namespace DRARITEC.IAP
{
    public class ProductInfo {
        public string Id { get; set; }
        public ProductType ProductType { get; set; }

        public ProductInfo(string id, ProductType type) {
            Id = id;
            ProductType = type;
        }

        public UnityEngine.Purchasing.ProductDefinition ToProductDefinition()
        {
            return new UnityEngine.Purchasing.ProductDefinition(Id, GetUnityPurchasingType());
        }

        /// <summary>
        /// Any value other than Consumable or NonConsumable becomes a Unity Subscription.
        /// </summary>
        private UnityEngine.Purchasing.ProductType GetUnityPurchasingType()
        {
            switch (ProductType)
            {
                case ProductType.Consumable:
                    return UnityEngine.Purchasing.ProductType.Consumable;
                case ProductType.NonConsumable:
                    return UnityEngine.Purchasing.ProductType.NonConsumable;
                default:
                    return UnityEngine.Purchasing.ProductType.Subscription;
            }
        }
    }
}
