/*
 * Switches a set of target objects on or off when a named movable object is dropped on this slot.
 * Start resolves an IActivatable from each entry of Objects and subscribes to the SlotDropDetector
 * on the same GameObject. When the slot accepts an object whose name is listed in Activators, that
 * object's IActivating component activates every resolved target. A rejection runs the same steps
 * but deactivates them instead. Objects without IActivating, or with unlisted names, are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRARITEC.Manipulation.Controllers;
using DRARITEC.Manipulation.Drop;
using DRARITEC.Manipulation.Interfaces;
using UnityEngine;

namespace DRARITEC.Events
{
  /// <summary>
  /// RequireComponent makes Unity add a SlotDropDetector, so the lookup in Start finds one.
  /// </summary>
  [RequireComponent(typeof (SlotDropDetector))]
  public class ObjectActivateController : MonoBehaviour
  {
    [SerializeField]
    public GameObject[] Objects;
    [SerializeField]
    private IActivatable[] Activatables;
    [SerializeField]
    public String[] Activators;
    private SlotDropDetector _slotDropDetector;

    private void Start()
    {
      // This replaces any serialized value. Indexes stay aligned with Objects, and an entry stays
      // null where the object is missing or has no IActivatable.
      this.Activatables = new IActivatable[this.Objects.Length];
      for (Int32 index = 0; index < this.Objects.Length; ++index)
      {
        GameObject gameObject = this.Objects[index];
        // Unity's overloaded equality also treats destroyed objects as null here.
        if (!(gameObject == null))
        {
          IActivatable activatable = gameObject.GetComponent<IActivatable>();
          if (activatable != null)
            this.Activatables[index] = activatable;
        }
      }
      this._slotDropDetector = this.GetComponent<SlotDropDetector>();
      this._slotDropDetector.OnSlotAcceptCallback += this.OnDrop;
      this._slotDropDetector.OnSlotRejectedCallback += this.OnReject;
    }

    private void OnReject(SlotDropDetector slotDropDetector, MovableObject movableObject)
    {
      // The match uses the exact GameObject name, so an instantiated copy whose name ends in
      // (Clone) is not an activator unless that name is listed.
      if (!this.Activators.Contains(movableObject.name))
        return;
      IActivating activating = movableObject.GetComponent<IActivating>();
      if (activating == null)
        return;
      foreach (IActivatable activatable in this.Activatables)
      {
        if (activatable != null)
          activating.Dectivate(activatable);
      }
    }

    private void OnDrop(SlotDropDetector slotDropDetector, MovableObject movableObject)
    {
      if (!this.Activators.Contains(movableObject.name))
        return;
      IActivating activating = movableObject.GetComponent<IActivating>();
      if (activating == null)
        return;
      foreach (IActivatable activatable in this.Activatables)
      {
        if (activatable != null)
          activating.Activate(activatable);
      }
    }
  }
}
