/*
 * Marks a surface that objects can be dropped on and relays place and remove notifications to two
 * UnityEvents, so listeners wired in the inspector or in code react to each.
 */
using DRARITEC.Events;
using DRARITEC.Manipulation.Controllers;
using UnityEngine;

namespace DRARITEC.Manipulation.Surface
{
    public class SurfaceId : MonoBehaviour 
    {
        public MovableObjectUnityEvent PlaceEvent = new MovableObjectUnityEvent();
        public MovableObjectUnityEvent RemoveEvent = new MovableObjectUnityEvent();
        public void OnObjectPlace(MovableObject movableObject)
        {
            PlaceEvent.Invoke(movableObject);
        }

        public void OnObjectRemove(MovableObject movableObject)
        {
            RemoveEvent.Invoke(movableObject);
        }
    }
}
