using System.Linq;
using UnityEngine;

namespace DRARITEC.Manipulation.Controllers
{
    /// <summary>
    /// The colliders that belong to one movable object (not to objects it holds), as one box.
    /// </summary>
    public class ObjectCollision
    {
        private readonly Collider[] _colliders;
        private readonly Vector3 _position;

        public ObjectCollision(MovableObject owner)
        {
            _position = owner.transform.position;
            _colliders = owner.GetComponentsInChildren<Collider>()
                .Where(c => c.GetComponentInParent<MovableObject>() == owner)
                .ToArray();
        }

        /// <summary>
        /// A point at the object's position when it has no collider.
        /// </summary>
        public Bounds GetBounds()
        {
            if (_colliders.Length == 0)
            {
                return new Bounds(_position, Vector3.zero);
            }
            var bounds = _colliders[0].bounds;
            foreach (var collider in _colliders.Skip(1))
            {
                bounds.Encapsulate(collider.bounds.min);
                bounds.Encapsulate(collider.bounds.max);
            }
            return bounds;
        }
    }
}
