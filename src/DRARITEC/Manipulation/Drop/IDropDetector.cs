using DRARITEC.Manipulation.Controllers;

namespace DRARITEC.Manipulation.Drop
{
    /// <summary>
    /// Something under the pointer that may take a dropped object.
    /// </summary>
    public interface IDropDetector
    {
        /// <summary>
        /// True when the detector took the object; the object then does not land on a surface.
        /// </summary>
        bool TryDrop(MovableObject movableObject);
    }
}
