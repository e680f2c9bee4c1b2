namespace DRARITEC.Config
{
    /// <summary>
    /// Whether an item is held in one hand or needs both.
    /// </summary>
    public enum HandState
    {
        OneHand
    }
}
