// Stand-in for UnityEngine.Camera: a perspective camera at its transform, sized by Screen.width/height.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float aspect => Screen.width / (float)Screen.height;

        /// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
        public static Camera main =>
            FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");

        private float TanHalfFov => (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        /// <summary>The camera-space direction through a screen point, at depth 1.</summary>
        private Vector3 LocalDirection(Vector3 screen)
        {
            float t = TanHalfFov;
            return new Vector3((screen.x / Screen.width * 2 - 1) * t * aspect, (screen.y / Screen.height * 2 - 1) * t, 1);
        }

        /// <summary>A ray from the near plane through the screen point (z ignored).</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Quaternion rot = transform.rotation;
            Vector3 local = LocalDirection(position);
            return new Ray(transform.position + rot * (local * nearClipPlane), rot * local);
        }

        /// <summary>x, y in pixels; z is the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float t = TanHalfFov;
            float sx = (local.x / (local.z * t * aspect) + 1) * 0.5f * Screen.width;
            float sy = (local.y / (local.z * t) + 1) * 0.5f * Screen.height;
            return new Vector3(sx, sy, local.z);
        }

        /// <summary>position.z is the distance in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return transform.position + transform.rotation * (LocalDirection(position) * position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position) =>
            new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
    }
}
