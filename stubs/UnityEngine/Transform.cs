// Stands in for UnityEngine.Transform (hierarchy, local and world position/rotation/scale) and RectTransform.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        private Vector3 _localPosition = Vector3.zero;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;

        internal Transform()
        {
        }

        public Vector3 localPosition
        {
            get { return _localPosition; }
            set { _localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return _localRotation; }
            set { _localRotation = value; }
        }

        public Vector3 localScale
        {
            get { return _localScale; }
            set { _localScale = value; }
        }

        public Vector3 position
        {
            get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
            set { _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
            set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        /// <summary>
        /// This stub multiplies scales per axis up the chain and ignores rotations, unlike Unity,
        /// whose lossyScale comes from the world matrix, so a rotated child of a non-uniformly
        /// scaled parent gets other values there.
        /// </summary>
        public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 point)
        {
            var p = _localPosition + _localRotation * Vector3.Scale(_localScale, point);
            return _parent == null ? p : _parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var p = (_parent == null ? point : _parent.InverseTransformPoint(point)) - _localPosition;
            p = Quaternion.Inverse(_localRotation) * p;
            return new Vector3(p.x / _localScale.x, p.y / _localScale.y, p.z / _localScale.z);
        }

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value, true); }
        }

        public Transform root => _parent == null ? this : _parent.root;

        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>Moves under a new parent; activity changes send OnEnable / OnDisable like Unity.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == _parent)
            {
                return;
            }
            var pos = position;
            var rot = rotation;
            var scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            _parent?._children.Remove(this);
            _parent = parent;
            _parent?._children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = _parent == null ? Vector3.one : _parent.lossyScale;
                _localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            }
            bool isActive = gameObject.activeInHierarchy;
            if (wasActive && !isActive)
            {
                Engine.Deactivate(gameObject);
            }
            else if (!wasActive && isActive)
            {
                Engine.Activate(gameObject);
            }
        }

        public int childCount => _children.Count;

        public Transform GetChild(int index) => _children[index];

        /// <summary>Finds a child by name, or by a path of names ("A/B").</summary>
        public Transform Find(string name)
        {
            var t = this;
            foreach (var part in name.Split('/'))
            {
                t = t._children.FirstOrDefault(c => c.name == part);
                if (t == null)
                {
                    return null;
                }
            }
            return t;
        }

        public bool IsChildOf(Transform parent) => this == parent || (_parent != null && _parent.IsChildOf(parent));

        private List<Transform> Siblings => _parent?._children ?? Engine.Live().Select(g => g.transform).Where(t => t._parent == null).ToList();

        public int GetSiblingIndex() => Siblings.IndexOf(this);

        /// <summary>
        /// This stub leaves a transform with no parent where it is, unlike Unity, which also
        /// reorders root objects within the scene.
        /// </summary>
        public void SetSiblingIndex(int index)
        {
            if (_parent != null)
            {
                _parent._children.Remove(this);
                _parent._children.Insert(System.Math.Min(System.Math.Max(index, 0), _parent._children.Count), this);
            }
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public IEnumerator GetEnumerator() => _children.ToList().GetEnumerator();

        internal virtual void CopyLocal(Transform other)
        {
            _localPosition = other._localPosition;
            _localRotation = other._localRotation;
            _localScale = other._localScale;
        }
    }

    /// <summary>A UI transform: anchors, pivot and size; its rect follows the parent's rect (the screen at the top).</summary>
    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);

        public Rect rect
        {
            get
            {
                var p = (parent as RectTransform)?.rect.size ?? new Vector2(Screen.width, Screen.height);
                var size = sizeDelta + new Vector2((anchorMax.x - anchorMin.x) * p.x, (anchorMax.y - anchorMin.y) * p.y);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        internal override void CopyLocal(Transform other)
        {
            base.CopyLocal(other);
            if (other is RectTransform r)
            {
                anchorMin = r.anchorMin;
                anchorMax = r.anchorMax;
                pivot = r.pivot;
                sizeDelta = r.sizeDelta;
            }
        }
    }
}
