namespace DRARITEC.Config
{
    /// <summary>
    /// What happens when one item is dropped onto another.
    /// </summary>
    public enum InteractionType
    {
        None,
        Create
    }
}
