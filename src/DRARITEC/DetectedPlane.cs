using UnityEngine;

namespace DRARITEC
{
    /// <summary>
    /// A surface found at screen centre: its pose, its distance from the camera and, when a
    /// physics ray found it, the plane object that was hit (null for hit-test results).
    /// </summary>
    public class DetectedPlane
    {
        public Vector3 Position { get; }
        public Quaternion Rotation { get; }
        public float Distance { get; }
        public GameObject GameObject { get; }

        public DetectedPlane(Vector3 position, Quaternion rotation, float distance, GameObject gameObject)
        {
            Position = position;
            Rotation = rotation;
            Distance = distance;
            GameObject = gameObject;
        }
    }
}
