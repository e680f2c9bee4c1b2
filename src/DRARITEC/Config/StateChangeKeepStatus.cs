namespace DRARITEC.Config
{
    /// <summary>
    /// Which item keeps existing after a state change.
    /// </summary>
    public enum StateChangeKeepStatus
    {
        KeepBoth
    }
}
