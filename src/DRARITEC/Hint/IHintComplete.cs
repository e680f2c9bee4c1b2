namespace DRARITEC.Hint
{
    /// <summary>
    /// An object that knows whether the task its hint asks for is done.
    /// </summary>
    public interface IHintComplete
    {
        bool IsHintComplete();
    }
}
