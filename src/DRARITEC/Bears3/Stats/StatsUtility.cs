using System.Linq;

namespace DRARITEC.Bears3.Stats
{
    /// <summary>
    /// Names of the analytics events and parameters.
    /// </summary>
    public static class StatsUtility
    {
        /// <summary>
        /// Product id parts and the name each product has in the purchase event.
        /// </summary>
        private static readonly string[][] PurchaseNames =
        {
            new[] { "fullversion", "Full_version" },
            new[] { "team", "Char" },
            new[] { "track", "Track" },
            new[] { "pirates", "Pirate" },
            new[] { "setar", "AR" }
        };

        /// <summary>
        /// Event name for an item and a kind, e.g. ("Char", "offer") gives "Char_offer".
        /// </summary>
        public static string GetEvent(string item, string kind)
        {
            return item + "_" + kind;
        }

        /// <summary>
        /// The purchase event's name for a product id; null for an unknown product.
        /// </summary>
        public static string GetPurchaseParametre(string purchaseId)
        {
            string[] pair = PurchaseNames.FirstOrDefault(p => purchaseId != null && purchaseId.Contains(p[0]));
            return pair == null ? null : pair[1];
        }
    }
}
