namespace DRARITEC.Config
{
    /// <summary>
    /// Which of the two items a state change applies to.
    /// </summary>
    public enum StateChangeSide
    {
        First
    }
}
