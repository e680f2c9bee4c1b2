namespace DRARITEC.Config
{
    /// <summary>
    /// Item rules read from the items config.
    /// </summary>
    public interface IItemsConfig
    {
        ItemInfo GetItemInfo(string itemId);
    }
}
