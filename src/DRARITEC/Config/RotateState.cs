namespace DRARITEC.Config
{
    /// <summary>
    /// Whether an item is laid on its side when it falls, and on which side.
    /// </summary>
    public enum RotateState
    {
        None,
        Left
    }
}
