namespace DRARITEC.Manipulation.Interfaces
{
    /// <summary>
    /// Something an activating item turns on and off.
    /// </summary>
    public interface IActivatable
    {
        void Activate();

        void Deactivate();
    }
}
