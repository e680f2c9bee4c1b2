/*
 * Serializable UnityEvent passing a MovableObject to inspector-wired handlers.
 */
using System;
using DRARITEC.Manipulation.Controllers;
using UnityEngine.Events;

namespace DRARITEC.Events
{
  [Serializable]
  public class MovableObjectUnityEvent : UnityEvent<MovableObject>
  {
  }
}
