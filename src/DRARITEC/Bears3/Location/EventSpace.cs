using System.Linq;
using UnityEngine;

namespace DRARITEC.Bears3.Location
{
    /// <summary>
    /// A location divided into parts (EventSpaceObject children).
    /// </summary>
    public class EventSpace : MonoBehaviour
    {
        /// <summary>
        /// The part nearest to the main camera.
        /// </summary>
        public EventSpaceObject CurrentSpaceObject
        {
            get
            {
                var cameraPosition = Camera.main.transform.position;
                return GetComponentsInChildren<EventSpaceObject>().OrderBy(s => (s.transform.position - cameraPosition).sqrMagnitude).FirstOrDefault();
            }
        }
    }
}
