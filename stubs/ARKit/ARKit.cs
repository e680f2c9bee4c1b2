// Stands in for the Unity ARKit plug-in (UnityEngine.XR.iOS, and the global UnityARCameraNearFar).
// There is no camera tracking: the stand-in works in Unity's world space. Planes are put there by the
// example or a test through the stand-in's own UnityARSessionNativeInterface.AddPlane(ARPlaneAnchor)
// HitTest casts the ray through Camera.main at the viewport point and
// meets those planes.
using System.Collections.Generic;
using UnityEngine;

public class UnityARCameraNearFar : MonoBehaviour
{
}

namespace UnityEngine.XR.iOS
{
    public enum ARHitTestResultType : long
    {
        ARHitTestResultTypeFeaturePoint = 1,
        ARHitTestResultTypeHorizontalPlane = 2,
        ARHitTestResultTypeExistingPlane = 8,
        ARHitTestResultTypeExistingPlaneUsingExtent = 16
    }

    public struct ARPoint
    {
        public double x;
        public double y;
    }

    /// <summary>A plane: its pose (transform), the centre of its extent in the plane's space, and its size along x and z.</summary>
    public struct ARPlaneAnchor
    {
        public Matrix4x4 transform;
        public Vector3 center;
        public Vector3 extent;
    }

    public struct ARHitTestResult
    {
        public double distance;
        public Matrix4x4 worldTransform;
    }

    public static class UnityARMatrixOps
    {
        /// <summary>The translation column.</summary>
        public static Vector3 GetPosition(Matrix4x4 matrix) => new Vector3(matrix.m03, matrix.m13, matrix.m23);

        /// <summary>The rotation of the matrix's (unit-scale) 3x3 part.</summary>
        public static Quaternion GetRotation(Matrix4x4 m)
        {
            var forward = new Vector3(m.m02, m.m12, m.m22);
            var up = new Vector3(m.m01, m.m11, m.m21);
            return Quaternion.LookRotation(forward, up);
        }
    }

    public class UnityARSessionNativeInterface
    {
        private static readonly UnityARSessionNativeInterface Session = new UnityARSessionNativeInterface();
        private static readonly List<ARPlaneAnchor> Planes = new List<ARPlaneAnchor>();

        static UnityARSessionNativeInterface()
        {
            Engine.Resetting += Planes.Clear;
        }

        public static UnityARSessionNativeInterface GetARSessionNativeInterface() => Session;

        public static void AddPlane(ARPlaneAnchor anchor) => Planes.Add(anchor);

        /// <summary>
        /// Hits of the ray through Camera.main at the viewport point: ExistingPlaneUsingExtent within a plane's
        /// extent, ExistingPlane and HorizontalPlane on its unbounded plane (HorizontalPlane: planes facing up
        /// only); feature points and vertical estimates: none. Nearest first; distance from the camera.
        /// </summary>
        public List<ARHitTestResult> HitTest(ARPoint point, ARHitTestResultType types)
        {
            var results = new List<ARHitTestResult>();
            var camera = Camera.main;
            if (camera == null)
            {
                return results;
            }
            var ray = camera.ScreenPointToRay(new Vector3((float)point.x * Screen.width, (float)point.y * Screen.height, 0f));
            foreach (var plane in Planes)
            {
                var rotation = UnityARMatrixOps.GetRotation(plane.transform);
                var normal = rotation * Vector3.up;
                var origin = UnityARMatrixOps.GetPosition(plane.transform);
                var denom = Vector3.Dot(ray.direction, normal);
                if (denom == 0f)
                {
                    continue;
                }
                var distance = Vector3.Dot(origin - ray.origin, normal) / denom;
                if (distance < 0f)
                {
                    continue;
                }
                var hit = ray.origin + ray.direction * distance;
                var local = Quaternion.Inverse(rotation) * (hit - origin) - plane.center;
                var inside = Mathf.Abs(local.x) <= plane.extent.x / 2f && Mathf.Abs(local.z) <= plane.extent.z / 2f;
                var ok = (types & ARHitTestResultType.ARHitTestResultTypeExistingPlane) != 0 ||
                         ((types & ARHitTestResultType.ARHitTestResultTypeExistingPlaneUsingExtent) != 0 && inside) ||
                         ((types & ARHitTestResultType.ARHitTestResultTypeHorizontalPlane) != 0 && Vector3.Dot(normal, Vector3.up) > 0.99f);
                if (!ok)
                {
                    continue;
                }
                var world = Matrix4x4.TRS(hit, rotation, Vector3.one);
                results.Add(new ARHitTestResult
                {
                    distance = (hit - camera.transform.position).magnitude,
                    worldTransform = world
                });
            }
            results.Sort((a, b) => a.distance.CompareTo(b.distance));
            return results;
        }
    }
}
