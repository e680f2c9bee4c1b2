/*
 * Extension helpers: replace a vector's y, test for a component, and walk a transform's direct
 * children lazily.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DRARITEC.Unity.Extensions
{
    public static class UnityExtensions
    {
        /// <summary>
        /// Vector3 is a struct, so this returns a new value and leaves v unchanged.
        /// </summary>
        public static Vector3 SetY(this Vector3 v, float y)
        {
            return new Vector3(v.x, y, v.z);
        }

        public static bool HasComponent<T>(this GameObject go) where T : Component
        {
            return go.GetComponent<T>() != null;
        }

        /// <summary>
        /// The direct children, in order.
        /// </summary>
        public static IEnumerable<Transform> GetChildren(this Transform t)
        {
            // childCount is read again on each step of the lazy walk.
            for (var i = 0; i < t.childCount; i++)
            {
                yield return t.GetChild(i);
            }
        }
    }
}
