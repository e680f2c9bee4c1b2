using System;
using DRARITEC.Manipulation.Controllers;

namespace DRARITEC.Manipulation.Surface
{
    /// <summary>
    /// A surface that tells when an object is placed on it.
    /// </summary>
    public interface IPlaceInterface
    {
        event Action<MovableObject> OnPlaceEvent;
    }
}
