using System;
using DRARITEC.Manipulation.Controllers;
using UnityEngine;

namespace DRARITEC.Manipulation.Surface
{
    /// <summary>
    /// The AR surface objects are placed on. Its SurfaceId (on this object or a parent) reports
    /// the drops, which are passed on as OnPlaceEvent and OnReleaseEvent.
    /// </summary>
    public class ARPlane : MonoBehaviour, IPlaceInterface
    {
        private SurfaceId _surface;

        public event Action<MovableObject> OnPlaceEvent;
        public event Action<MovableObject> OnReleaseEvent;

        private void Awake()
        {
            _surface = GetComponentInParent<SurfaceId>();
            _surface.PlaceEvent.AddListener(OnObjectPlace);
            _surface.RemoveEvent.AddListener(OnObjectRemove);
        }

        private void OnDestroy()
        {
            _surface.PlaceEvent.RemoveListener(OnObjectPlace);
            _surface.RemoveEvent.RemoveListener(OnObjectRemove);
        }

        private void OnObjectPlace(MovableObject movableObject)
        {
            OnPlaceEvent?.Invoke(movableObject);
        }

        private void OnObjectRemove(MovableObject movableObject)
        {
            OnReleaseEvent?.Invoke(movableObject);
        }
    }
}
