namespace DRARITEC.IAP
{
    /// <summary>
    /// Kind of an in-app product.
    /// </summary>
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }
}
