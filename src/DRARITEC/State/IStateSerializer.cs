namespace DRARITEC.State
{
    /// <summary>
    /// Saves and loads the game's scenes.
    /// </summary>
    public interface IStateSerializer
    {
    }
}
