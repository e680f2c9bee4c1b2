using System;
using DRARITEC.Manipulation.Surface;
using UnityEngine;

namespace DRARITEC
{
    /// <summary>
    /// Finds the surface the AR camera looks at and makes it the plane that objects are placed on.
    /// </summary>
    public interface IPlaneManager
    {
        /// <summary>
        /// Raised with the new active plane, or with null when it is cleared.
        /// </summary>
        event Action<ARPlane> ActivePlaneSelected;

        ARPlane ActivePlane { get; }

        DetectedPlane DetectedPlane { get; }

        void UpdateFocus();

        ARPlane ActivatePlane();

        void DeactivatePlane();

        bool GetFocusSquarePlace(out Vector3 pos, out Quaternion rot);
    }
}
