namespace DRARITEC.Manipulation.Controllers
{
    /// <summary>
    /// An extra copy that may be taken away to make room for a new one.
    /// </summary>
    public interface IReleasableMO
    {
        bool CanBeReleased();

        void Release();
    }
}
