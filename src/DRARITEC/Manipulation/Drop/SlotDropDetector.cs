using System;
using DRARITEC.Manipulation.Controllers;
using DRARITEC.State;
using UnityDI.SceneObjectBinding;
using UnityEngine;

namespace DRARITEC.Manipulation.Drop
{
    /// <summary>
    /// Holds one movable object as its child: a dropped one, or one placed in it in the scene.
    /// </summary>
    public class SlotDropDetector : SceneObject, IDropDetector, IStateSerializable
    {
        [SerializeField]
        private UniqueId _uniqueId = new UniqueId();

        public event Action<SlotDropDetector, MovableObject> OnSlotAcceptCallback;
        public event Action<SlotDropDetector, MovableObject> OnSlotRejectedCallback;

        public MovableObject AttachedMovableObject { get; private set; }

        public UniqueId UniqueId
        {
            get => _uniqueId;
            set => _uniqueId = value;
        }

        /// <summary>
        /// Not saved: the held object saves the slot it is in.
        /// </summary>
        public ObjectState State
        {
            get => null;
            set { }
        }

        public override void Awake()
        {
            base.Awake();
            for (var i = 0; i < transform.childCount; i++)
            {
                var movableObject = transform.GetChild(i).GetComponent<MovableObject>();
                if (movableObject != null)
                {
                    AttachedMovableObject = movableObject;
                    break;
                }
            }
        }

        /// <summary>
        /// An empty slot takes the object.
        /// </summary>
        public bool TryDrop(MovableObject movableObject)
        {
            if (AttachedMovableObject != null)
            {
                return false;
            }

            if (!movableObject.IsAttached)
            {
                movableObject.FreeParent = movableObject.transform.parent;
            }

            AttachedMovableObject = movableObject;
            movableObject.transform.SetParent(transform);
            movableObject.transform.localPosition = Vector3.zero;
            movableObject.transform.localRotation = Quaternion.identity;
            movableObject.GetComponent<Rigidbody>().isKinematic = true;
            OnSlotAcceptCallback?.Invoke(this, movableObject);
            return true;
        }

        /// <summary>
        /// Lets the held object go, back to where it was in the hierarchy before a slot took it.
        /// </summary>
        public void Reject()
        {
            var movableObject = AttachedMovableObject;
            if (movableObject == null)
            {
                return;
            }

            AttachedMovableObject = null;
            if (movableObject.transform.parent == transform)
            {
                movableObject.transform.SetParent(movableObject.FreeParent, true);
                movableObject.GetComponent<Rigidbody>().isKinematic = movableObject.IsKinematic;
            }

            OnSlotRejectedCallback?.Invoke(this, movableObject);
        }
    }
}
