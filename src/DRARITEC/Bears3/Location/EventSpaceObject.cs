using UnityEngine;

namespace DRARITEC.Bears3.Location
{
    /// <summary>
    /// One part of a location (a child of its EventSpace); hints ask only about the objects of the
    /// part the camera is at.
    /// </summary>
    public class EventSpaceObject : MonoBehaviour
    {
    }
}
