/*
 * Holds one serialized UnityEvent for the inspector and defines no methods.
 */
using UnityEngine;
using UnityEngine.Events;

public class DisableOnEvent : MonoBehaviour
{
  [SerializeField]
  private UnityEvent _event;
}
