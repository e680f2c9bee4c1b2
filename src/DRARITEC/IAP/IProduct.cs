namespace DRARITEC.IAP
{
    /// <summary>
    /// An in-app product as the game sees it.
    /// </summary>
    public interface IProduct
    {
        string Id { get; }
        bool IsPurchased { get; }
        bool CanBePurchased { get; }
        /// <summary>
        /// The store's price text; null until the store has answered.
        /// </summary>
        string LocalizedPrice { get; }
    }
}
