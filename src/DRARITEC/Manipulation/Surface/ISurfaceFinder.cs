using DRARITEC.Manipulation.Controllers;
using UnityEngine;

namespace DRARITEC.Manipulation.Surface
{
    public interface ISurfaceFinder
    {
        /// <summary>
        /// The surface a dragged object lands on when let go at screenPos, or null.
        /// </summary>
        SurfaceId FindSurfaceToDrop(MovableObject movableObject, Vector2 screenPos, out SurfaceInfo surfaceInfo);
    }
}
