/*
 * Finds the AR surface under the screen centre and turns it into the active plane. UpdateFocus
 * combines a physics raycast against ARPlane colliders with a ring of ARKit hit tests, and keeps
 * the nearer result as DetectedPlane. ActivatePlane then shows the hit plane object or places a
 * prefab instance at the hit-test pose, raising ActivePlaneSelected when the active plane changes.
 * DeactivatePlane clears both references. UpdateFocus must run before ActivatePlane, or
 * DetectedPlane is null and activation returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRARITEC.Common;
using DRARITEC.Manipulation.Surface;
using UnityEngine;
using UnityEngine.XR.iOS;

namespace DRARITEC
{
    public class PlaneManager : MonoBehaviour, IPlaneManager
    {
        /// <summary>
        /// Tried in this order by HitTestAt, which returns from the first type that gives a usable
        /// distance, so existing planes win over estimated horizontal planes and feature points.
        /// </summary>
        private static readonly ARHitTestResultType[] _resultTypes = new [] {ARHitTestResultType.ARHitTestResultTypeExistingPlaneUsingExtent, ARHitTestResultType.ARHitTestResultTypeHorizontalPlane, ARHitTestResultType.ARHitTestResultTypeFeaturePoint};
        /// <summary>
        /// A distance joins a group only when it lies strictly within plus or minus this value of
        /// the group's current mean.
        /// </summary>
        private const float CombineDelta = 0.05f;
        /// <summary>
        /// Compared against a squared length, so hits nearer than about 0.316 to the camera (square
        /// root of 0.1) are skipped.
        /// </summary>
        private const float MinDistance = 0.1f; // dont less than (0.1)!

        [SerializeField] private GameObject _planePrefab = null;
        /// <summary>
        /// Used as the z of the screen-centre point; GetFocusSquarePlace reads it as the world
        /// depth for ScreenToWorldPoint.
        /// </summary>
        [SerializeField] private float _findingSquareDist = 3;
        [SerializeField] private GameObject _debugMarker = null;
        /// <summary>
        /// Number of screen points sampled on the hit-test circle; they are spread evenly by angle.
        /// </summary>
        [SerializeField] private int _hitPointCount = 5;
        private ARPlane _activePlane;
        /// <summary>
        /// Prefab instance from the last hit-test activation; it is destroyed before a new one is
        /// made, so at most one exists.
        /// </summary>
        private GameObject _hitTestPlane;
        public DetectedPlane DetectedPlane { get; private set; }

        public ARPlane ActivePlane
        {
            get { return _activePlane; }
            // Raises ActivePlaneSelected only on an actual change, including a change to null, so
            // listeners see each switch exactly once.
            private set
            {
                if (_activePlane != value)
                {
                    _activePlane = value;
                    ActivePlaneSelected?.Invoke(_activePlane);
                }
            }
        }

        public event Action<ARPlane> ActivePlaneSelected;

        private void Awake()
        {
        }

        private void Start()
        {
            _debugMarker.SetActive(false);
        }

        public void UpdateFocus()
        {
            DetectPlane();
        }

        /// <summary>
        /// Returns the ARPlane found in the children of the shown object, which can itself be null
        /// if the object has none; returns null when nothing was detected.
        /// </summary>
        public ARPlane ActivatePlane()
        {
            Debug.Log($"[AR] Activating plane");

            var go = SetPlane(DetectedPlane);
            if (go == null)
            {
                return null;
            }

            ActivePlane = go.GetComponentInChildren<ARPlane>();
            return ActivePlane;
        }

        private GameObject SetPlane(DetectedPlane plane)
        {
            if (plane == null)
            {
                Debug.LogWarning("[AR] Focused plane not found");
                return null;
            }

            // Raycast results carry the hit plane object, which is reused; hit-test results carry
            // null and get a new prefab instance in place of the previous one.
            if (plane.GameObject != null)
            {
                // Raycast results reuse the plane object that was hit, so only its rotation is set
                // here and its position is left as it is.
                plane.GameObject.transform.rotation = plane.Rotation;
                plane.GameObject.SetActive(true);
                return plane.GameObject;
            }

            Debug.Log($"[AR] Instantiating hit test plane");
            if (_hitTestPlane)
            {
                Destroy(_hitTestPlane);
            }
            // Replaces any earlier instance, which was destroyed just above.
            var planeInstance = _hitTestPlane = Instantiate(_planePrefab);
            planeInstance.transform.position = plane.Position;
            planeInstance.transform.rotation = plane.Rotation;
            planeInstance.transform.localScale = Vector3.one;
            planeInstance.SetActive(true);
            return planeInstance;
        }

        /// <summary>
        /// Only clears references and raises the change event; plane objects stay active in the
        /// scene.
        /// </summary>
        public void DeactivatePlane()
        {
            Debug.Log($"[AR] Deactivating plane");
            ActivePlane = null;
            DetectedPlane = null;
        }

        /// <summary>
        /// Succeeds only while the camera's forward vector points below the horizon. The position
        /// is the screen-centre point at _findingSquareDist. The rotation faces horizontally back
        /// toward the camera.
        /// </summary>
        public bool GetFocusSquarePlace(out Vector3 pos, out Quaternion rot)
        {
            var screenPosition = new Vector3 (Screen.width / 2f, Screen.height / 2f, _findingSquareDist);
            if (Vector3.Dot (Camera.main.transform.forward, Vector3.down) > 0) {
                pos = Camera.main.ScreenToWorldPoint (screenPosition);

                Vector3 cameraDirection = pos - Camera.main.transform.position;
                Vector3 cross = Vector3.Cross (cameraDirection, Vector3.up);
                // Equals minus the horizontal part of cameraDirection; e.g. a direction of
                // (0,-1,1) gives (0,0,-1), a yaw-only direction pointing back at the camera.
                Vector3 towardCamera = Vector3.Cross (cross, Vector3.up);
                rot = Quaternion.LookRotation (towardCamera, Vector3.up);
                return true;
            }

            pos = Vector3.zero;
            rot = Quaternion.identity; 
            return false;
        }

        /// <summary>
        /// Copies the DetectedPlane pose onto the debug marker, and hides the marker when there is
        /// none.
        /// </summary>
        private void PlaceDebugMarker()
        {
            if (DetectedPlane == null)
            {
                _debugMarker.SetActive(false);
                return;
            }
            _debugMarker.SetActive(true);
            _debugMarker.transform.position = DetectedPlane.Position;
            _debugMarker.transform.rotation = DetectedPlane.Rotation;
        }

        private void DetectPlane()
        {
            var screenPosition = new Vector3 (Screen.width / 2f, Screen.height / 2f, _findingSquareDist);
            // ScreenPointToRay uses only the x and y of the point, so the depth has no effect
            // here.
            var screenRay = Camera.main.ScreenPointToRay(screenPosition);

            DetectedPlane planeByRay = null;
            RaycastHit hit;
            // Raycast reports only the closest collider; if that collider has no ARPlane, there is
            // no ray result, even when a plane lies behind it.
            if (Physics.Raycast(screenRay, out hit) && hit.collider.gameObject.GetComponent<ARPlane>() != null)
            {
                planeByRay = new DetectedPlane(hit.point, hit.transform.rotation, hit.distance, hit.collider.gameObject);
            }

            var planeByHitTest = DetectSurfaceByHitTest();

            if (planeByRay == null)
            {
                DetectedPlane = planeByHitTest;
                return;
            }

            if (planeByHitTest == null)
            {
                DetectedPlane = planeByRay;
                return;
            }

            // The nearer candidate wins; on equal distances the hit-test result is kept.
            DetectedPlane = planeByRay.Distance < planeByHitTest.Distance ? planeByRay : planeByHitTest;
        }

        private DetectedPlane DetectSurfaceByHitTest()
        {
            // Samples lie on a circle around the screen centre with a radius of one fifth of the
            // screen height; e.g. 5 points on a 1920-pixel-high screen sit 384 px out, 72 degrees
            // apart.
            var radius = Screen.height / 5f;
            float angle = 0;
            var distances = new List<float>();
            for (int i = 0; i < _hitPointCount; i++)
            {
                var position = new Vector2(Screen.width / 2f +  Mathf.Cos(angle) * radius, Screen.height / 2f + Mathf.Sin(angle) * radius);
                angle += 2 * Mathf.PI / _hitPointCount;
                var distance = HitTestAt(position);
                // A negative distance means this sample found no hit beyond MinDistance.
                if (distance < 0)
                    continue;
                distances.Add(distance);
            }

            if (!distances.Any())
                return null;

            return CombineResults(distances.ToArray());
        }

        /// <summary>
        /// Groups close distances and picks the mean of the largest group. E.g. [1.00, 1.03, 2.00,
        /// 1.02] gives groups {1.00, 1.03, 1.02} and {2.00}, so the result is 3.05/3 ≈ 1.017. If
        /// every group has one member, the plain mean of all distances is used instead.
        /// </summary>
        private DetectedPlane CombineResults(float[] distances)
        {
            var weightedDistances = new List<Pair<float, int>>();
            for (int i = 0; i < distances.Length; i++)
            {
                bool added = false;
                foreach (var group in weightedDistances)
                {
                    // The mean moves as members are added, so the grouping can depend on the order
                    // of the distances.
                    var mid = group.First / group.Second;
                    var dst = distances[i];
                    if (mid - CombineDelta < dst && mid + CombineDelta > dst)
                    {
                        group.First += dst;
                        group.Second += 1;
                        added = true;
                        break;
                    }
                }

                if (!added)
                {
                    weightedDistances.Add(new Pair<float, int>{First = distances[i], Second = 1});
                }
            }

            float distance = 0;
            // Starting at 1 means the average path is taken only when no group has two or more
            // members.
            var maxWeight = 1;
            foreach (var pair in weightedDistances)
            {
                if (pair.Second > maxWeight)
                {
                    maxWeight = pair.Second;
                }
            }

            if (maxWeight == 1)
            {
                for (int i = 0; i < distances.Length; i++)
                {
                    distance += distances[i];
                }
                distance /= distances.Length;
            }
            else
            {
                // When several groups share the top size, the earliest one formed wins.
                var first = weightedDistances.First( p => p.Second == maxWeight);
                distance = first.First / first.Second;
            }

            // The point is placed along the camera's forward axis, not at the sampled screen
            // points. The null GameObject makes SetPlane instantiate the prefab.
            var position = Camera.main.transform.position + Camera.main.transform.forward * distance;
            return new DetectedPlane(position, Quaternion.identity, distance, null);
        }

        /// <summary>
        /// Returns the farthest hit distance for the first result type that has a hit beyond
        /// MinDistance, or -1 if no type does. The screen point is converted to a normalized
        /// viewport point for the ARKit hit test.
        /// </summary>
        private float HitTestAt(Vector2 pt)
        {
            var viewportPosition = Camera.main.ScreenToViewportPoint (pt);

            ARPoint point = new ARPoint {
                x = viewportPosition.x,
                y = viewportPosition.y
            };

            float distanceMax = -1f;
            foreach (var type in _resultTypes)
            {
                var hits = UnityARSessionNativeInterface.GetARSessionNativeInterface().HitTest(point, type);
                if (!hits.Any())
                    continue;

                foreach (var result in hits)
                {
                    if ((UnityARMatrixOps.GetPosition(result.worldTransform) - Camera.main.transform.position).sqrMagnitude < MinDistance)
                        continue;

                    if (distanceMax < result.distance)
                    {
                        distanceMax = (float) result.distance;
                    }
                }

                // If every hit of this type was skipped, the next type is tried.
                if (distanceMax > 0)
                    return distanceMax;
            }
            return -1;
        }
    }
}
