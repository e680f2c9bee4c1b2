using System;
using System.Collections.Generic;
using System.Linq;
using DRARITEC.Config;
using DRARITEC.Manipulation.Drop;
using DRARITEC.Manipulation.Surface;
using DRARITEC.State;
using QuabeVia;
using QuabeVia.UserInput;
using UnityDI;
using UnityDI.SceneObjectBinding;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DRARITEC.Manipulation.Controllers
{
    /// <summary>
    /// An item the player drags with a finger: it follows the pointer while pressed and, on release,
    /// goes into a drop detector under the pointer (a slot, a panel) or lands on the surface the
    /// surface finder picks.
    /// </summary>
    public class MovableObject : SceneObject, IStateSerializable
    {
        [SerializeField]
        private UniqueId _uniqueId = new UniqueId();

        [SerializeField]
        private bool _isKinematic;

        [SerializeField]
        private InteractionDropDetector _interactionDrop;

        private bool _isDragging;
        private PointerEventData _pointer;
        private float _dragDistance;
        private Vector3 _startPosition;
        private SurfaceId _surface;

        public event Action<MovableObject> OnPlacedCallback;

        #region Dependencies

        [Dependency]
        public IItemsConfig ItemsConfig { private get; set; }

        [Dependency]
        public ISurfaceFinder SurfaceFinder { private get; set; }

        [Dependency]
        public Camera Camera { private get; set; }

        #endregion

        public UniqueId UniqueId
        {
            get => _uniqueId;
            set => _uniqueId = value;
        }

        /// <summary>
        /// Position, rotation and the water flag; restoring puts the object back. (The save keeps the
        /// holding slot itself.)
        /// </summary>
        public ObjectState State
        {
            get
            {
                var result = new ObjectState();
                var p = transform.position;
                var r = transform.rotation.eulerAngles;
                result.Add("Position", new[] {p.x, p.y, p.z});
                result.Add("Rotation", new[] {r.x, r.y, r.z});
                result.Add("InWater", InWater);
                return result;
            }
            set
            {
                if (value.ContainsKey("Position"))
                {
                    transform.position = ToVector3(value["Position"]);
                }

                if (value.ContainsKey("Rotation"))
                {
                    transform.rotation = Quaternion.Euler(ToVector3(value["Rotation"]));
                }

                if (value.ContainsKey("InWater"))
                {
                    InWater = Convert.ToBoolean(value["InWater"]);
                }
            }
        }

        public bool IsKinematic => _isKinematic;

        public bool InWater { get; private set; }

        /// <summary>
        /// True while a drag is going on.
        /// </summary>
        public bool IsDragable => _isDragging;

        /// <summary>
        /// The slot that holds this object: its direct parent, when that slot has it attached.
        /// </summary>
        public SlotDropDetector Slot
        {
            get
            {
                var slot = transform.parent != null ? transform.parent.GetComponent<SlotDropDetector>() : null;
                return slot != null && slot.AttachedMovableObject == this ? slot : null;
            }
        }

        public bool IsAttached => Slot != null;

        /// <summary>
        /// The object was last put into a slot and is still held there.
        /// </summary>
        public bool LasSlot => IsAttached;

        public ItemType ItemCurrentFlags => Info.Type;

        public InteractionDropDetector InteractionDrop => _interactionDrop;

        public int SortIndex { get; private set; }

        /// <summary>
        /// Where the object goes in the hierarchy when a slot lets it go.
        /// </summary>
        internal Transform FreeParent { get; set; }

        private ItemInfo Info => ItemsConfig.GetItemInfo(name);

        /// <summary>
        /// False for a tag the item may not rest on, and for water unless the item floats.
        /// </summary>
        public bool CanBePlacedAt(string tag, int layer)
        {
            var info = Info;
            if (layer == Layers.Water.LayerIndex && !info.FloatMethod.IsFloatInWater())
            {
                return false;
            }

            return !info.CantBePlacedAt.Contains(tag);
        }

        /// <summary>
        /// This object first, then the serializable parts under it that no nested movable object
        /// (one held in a slot) owns.
        /// </summary>
        public IEnumerable<IStateSerializable> IterateStateSerializable()
        {
            yield return this;
            foreach (var part in GetComponentsInChildren<IStateSerializable>(true))
            {
                var component = part as Component;
                if (part != (IStateSerializable) this && component != null &&
                    component.GetComponentInParent<MovableObject>() == this)
                {
                    yield return part;
                }
            }
        }

        public void SetVisible(bool visible)
        {
            foreach (var r in GetComponentsInChildren<Renderer>(true))
            {
                r.enabled = visible;
            }
        }

        public void SetSortIndex(int index)
        {
            SortIndex = index;
        }

        /// <summary>
        /// Starts a drag: the object is lifted out of physics and follows the pointer at its
        /// distance from the camera.
        /// </summary>
        public void OnPointerDownStart(PointerEventData eventData)
        {
            _pointer = eventData;
            _isDragging = true;
            TouchController.IsDragObject = true;
            _startPosition = transform.position;
            _dragDistance = Vector3.Distance(Camera.transform.position, transform.position);
            GetComponent<Rigidbody>().isKinematic = true;
        }

        private void Update()
        {
            if (!_isDragging)
            {
                return;
            }

            // The drag ends when the pointer's finger has left the screen.
            if (!Input.touches.Any(t => t.fingerId == _pointer.pointerId &&
                                        t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled))
            {
                OnPointerUp(_pointer);
                return;
            }

            var ray = Camera.ScreenPointToRay(_pointer.position);
            transform.position = ray.origin + ray.direction * _dragDistance;
        }

        /// <summary>
        /// Ends a drag: a drop detector under the pointer takes the object, else it lands on the
        /// surface found there, else it goes back to where the drag started.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            if (!_isDragging)
            {
                return;
            }

            _isDragging = false;
            var rb = GetComponent<Rigidbody>();

            var dropPosition = transform.position;
            if (TryDropToDetector(eventData))
            {
                // Back to the start, unless a slot holds it or the detector took it away (a panel).
                if (!IsAttached && transform.position == dropPosition)
                {
                    transform.position = _startPosition;
                    rb.isKinematic = IsKinematic;
                }

                return;
            }

            var surface = SurfaceFinder.FindSurfaceToDrop(this, eventData.position, out var surfaceInfo);
            if (surface == null)
            {
                transform.position = _startPosition;
                return;
            }

            Slot?.Reject();
            transform.position = surfaceInfo.LandingPos;
            InWater = surfaceInfo.InWater;
            rb.isKinematic = IsKinematic;
            if (_surface != null)
            {
                _surface.OnObjectRemove(this);
            }

            _surface = surface;
            surface.OnObjectPlace(this);
            OnPlacedCallback?.Invoke(this);
        }

        /// <summary>
        /// Offers the object to the drop detectors under the pointer, nearest first, skipping what
        /// lies inside this object; a slot that takes it ends its stay on a surface.
        /// </summary>
        private bool TryDropToDetector(PointerEventData eventData)
        {
            var results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventData, results);
            foreach (var result in results)
            {
                if (result.gameObject.transform.IsChildOf(transform))
                {
                    continue;
                }

                var detector = result.gameObject.GetComponentInParent<IDropDetector>();
                if (detector == null)
                {
                    continue;
                }

                var oldSlot = Slot;
                if (detector == (IDropDetector) oldSlot)
                {
                    // Let go over its own slot: it stays there.
                    transform.position = _startPosition;
                    return true;
                }

                if (!detector.TryDrop(this))
                {
                    continue;
                }

                if (IsAttached)
                {
                    oldSlot?.Reject();
                    if (_surface != null)
                    {
                        _surface.OnObjectRemove(this);
                        _surface = null;
                    }

                    InWater = false;
                    OnPlacedCallback?.Invoke(this);
                }

                return true;
            }

            return false;
        }

        private static Vector3 ToVector3(object value)
        {
            var v = ((System.Collections.IEnumerable) value).Cast<object>().Select(Convert.ToSingle).ToArray();
            return new Vector3(v[0], v[1], v[2]);
        }
    }
}
