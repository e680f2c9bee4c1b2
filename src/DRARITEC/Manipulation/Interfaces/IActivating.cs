namespace DRARITEC.Manipulation.Interfaces
{
    /// <summary>
    /// An item that works activatables when it is put into or taken from a slot.
    /// </summary>
    public interface IActivating
    {
        void Activate(IActivatable activatable);

        void Dectivate(IActivatable activatable);
    }
}
