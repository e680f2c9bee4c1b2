using System;
using DRARITEC.Manipulation.Surface;
using UnityEngine;

namespace DRARITEC
{
    public class EditorPlaneManager : MonoBehaviour, IPlaneManager
    {

        public DetectedPlane DetectedPlane { get; private set; }
        public ARPlane ActivePlane
        {
            get; private set;
        }

        [SerializeField] private ARPlane _plane;

        [SerializeField] bool _findNow = false;
        [SerializeField] private float _findingSquareDist = 3.0f;

        /// <summary> 
        /// Emitted when the active plane is set or cleared.
        /// </summary>
        public event Action<ARPlane> ActivePlaneSelected;

        public void Start()
        {
            Destroy(gameObject);
        }

        public void UpdateFocus()
        {
            // With _findNow off, DetectedPlane is cleared on every call, so a plane exists only
            // while the flag stays set.
            if (_findNow)
            {
                GameObject go = _plane.gameObject;
                DetectedPlane = new DetectedPlane(
                    go.transform.position,
                    go.transform.rotation,
                    (go.transform.position - Camera.main.transform.position).sqrMagnitude,
                    go);
            }
            else
            {
                DetectedPlane = null;
            }
        }
        
        public void DeactivatePlane()
        {
            // Clearing an already empty plane raises no event, so listeners get null only once per
            // deactivation.
            if (ActivePlane == null)
            {
                return;
            }

            ActivePlane = null;
            ActivePlaneSelected?.Invoke(null);
        }

        public ARPlane ActivatePlane()
        {
            ActivePlane = _plane;
            ActivePlaneSelected?.Invoke(ActivePlane);
            return ActivePlane;
        }

        public bool GetFocusSquarePlace(out Vector3 pos, out Quaternion rot)
        {
            // Z is the distance in front of the camera, so the marker sits _findingSquareDist
            // world units along the screen-centre ray.
            Vector3 queryPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, _findingSquareDist);

            // Place the square only when the camera is looking downward
            if (Vector3.Dot(Camera.main.transform.forward, Vector3.down) > 0)
            {
                pos = Camera.main.ScreenToWorldPoint(queryPosition);

                Vector3 cameraNormal = pos - Camera.main.transform.position;

                // ortho is horizontal and perpendicular to the view ray, so crossing it with up
                // again gives the horizontal direction back toward the camera.
                Vector3 ortho = Vector3.Cross(cameraNormal, Vector3.up);
                Vector3 towardCamera = Vector3.Cross(ortho, Vector3.up);
                // Facing towardCamera with up as up keeps the marker upright and turned to face the
                // camera.
                rot = Quaternion.LookRotation(towardCamera, Vector3.up);

                return true;
            }
            // Else return false;
            pos = Vector3.zero;
            rot = Quaternion.identity;
            return false;
        }
    }
}
