// Stand-in for UnityEngine.Physics, Rigidbody, Collider, BoxCollider and Collider2D:
// no simulation, only queries against enabled BoxColliders on active objects, as world-space boxes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = -1;

        /// <summary>Bit b of _ignored[a]: layers a and b do not collide.</summary>
        private static readonly int[] _ignored = new int[32];

        static Physics()
        {
            Engine.Resetting += () => Array.Clear(_ignored, 0, 32);
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore)
            {
                _ignored[layer1] |= 1 << layer2;
                _ignored[layer2] |= 1 << layer1;
            }
            else
            {
                _ignored[layer1] &= ~(1 << layer2);
                _ignored[layer2] &= ~(1 << layer1);
            }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => (_ignored[layer1] & (1 << layer2)) != 0;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers)
        {
            RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        /// <summary>Every collider the ray enters (not those it starts in), nearest first.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (BoxCollider c in LiveColliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && c.Raycast(ray, out RaycastHit hit, maxDistance))
                    hits.Add(hit);
            }
            // Hits are sorted nearest first here; Unity gives RaycastAll hits in no guaranteed
            // order.
            return hits.OrderBy(h => h.distance).ToArray();
        }

        internal static IEnumerable<BoxCollider> LiveColliders() =>
            Object.FindObjectsOfType<BoxCollider>().Where(c => c.enabled);
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }

        /// <summary>The nearest hit of the body's colliders swept along direction.</summary>
        public bool SweepTest(Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity)
        {
            RaycastHit[] hits = SweepTestAll(direction, maxDistance);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        /// <summary>
        /// One hit per other collider that the body's box colliders run into, nearest first; the layer
        /// matrix is honoured, colliders already overlapping at the start are not reported.
        /// </summary>
        public RaycastHit[] SweepTestAll(Vector3 direction, float maxDistance = Mathf.Infinity)
        {
            Vector3 dir = direction.normalized;
            List<BoxCollider> own = GetComponentsInChildren<BoxCollider>()
                .Where(c => c.enabled && c.attachedRigidbody == this).ToList();
            var best = new Dictionary<BoxCollider, RaycastHit>();
            foreach (BoxCollider other in Physics.LiveColliders())
            {
                if (own.Contains(other))
                    continue;
                foreach (BoxCollider mine in own)
                {
                    if (Physics.GetIgnoreLayerCollision(mine.gameObject.layer, other.gameObject.layer))
                        continue;
                    if (BoxCollider.Sweep(mine.GetWorldBox(), dir, other.GetWorldBox(), maxDistance, out RaycastHit hit)
                        && (!best.TryGetValue(other, out RaycastHit old) || hit.distance < old.distance))
                    {
                        hit.collider = other;
                        best[other] = hit;
                    }
                }
            }
            return best.Values.OrderBy(h => h.distance).ToArray();
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        public virtual bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        /// <summary>A box in world space: centre, rotation and half sizes along its own axes.</summary>
        internal struct Box
        {
            public Vector3 Center;
            public Quaternion Rotation;
            public Vector3 Half;

            public Vector3 Axis(int i) => Rotation * (i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward);
        }

        internal Box GetWorldBox()
        {
            Vector3 s = Vector3.Scale(size, transform.lossyScale);
            return new Box
            {
                Center = transform.TransformPoint(center),
                Rotation = transform.rotation,
                Half = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)) * 0.5f
            };
        }

        /// <summary>The axis-aligned box around the rotated world box.</summary>
        public override Bounds bounds
        {
            // Computed even when the collider is disabled or its object is inactive; Unity returns
            // an empty box in those cases.
            get
            {
                Box b = GetWorldBox();
                Vector3 e = Vector3.zero;
                for (int i = 0; i < 3; i++)
                {
                    Vector3 a = b.Axis(i) * b.Half[i];
                    e += new Vector3(Math.Abs(a.x), Math.Abs(a.y), Math.Abs(a.z));
                }
                return new Bounds(b.Center, e * 2);
            }
        }

        /// <summary>Slab test in the box's own space; a ray that starts inside does not hit.</summary>
        public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            Box b = GetWorldBox();
            Quaternion inv = Quaternion.Inverse(b.Rotation);
            Vector3 o = inv * (ray.origin - b.Center);
            Vector3 d = inv * ray.direction;
            float tEnter = float.NegativeInfinity, tExit = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (Math.Abs(o[i]) > b.Half[i])
                        return false;
                    continue;
                }
                float t1 = (-b.Half[i] - o[i]) / d[i];
                float t2 = (b.Half[i] - o[i]) / d[i];
                if (t1 > t2)
                    (t1, t2) = (t2, t1);
                if (t1 > tEnter)
                {
                    tEnter = t1;
                    axis = i;
                }
                tExit = Math.Min(tExit, t2);
            }
            if (axis < 0 || tEnter > tExit || tEnter < 0 || tEnter > maxDistance)
                return false;
            hitInfo = new RaycastHit
            {
                point = ray.origin + ray.direction * tEnter,
                distance = tEnter,
                collider = this
            };
            return true;
        }

        /// <summary>
        /// Separating-axis sweep of box a along the unit direction dir against box b: the distance of
        /// first contact and the point of b nearest to a then.
        /// </summary>
        internal static bool Sweep(Box a, Vector3 dir, Box b, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            var axes = new List<Vector3>();
            for (int i = 0; i < 3; i++)
            {
                axes.Add(a.Axis(i));
                axes.Add(b.Axis(i));
            }
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    Vector3 c = Vector3.Cross(a.Axis(i), b.Axis(j));
                    if (c.sqrMagnitude > 1e-6f)
                        axes.Add(c.normalized);
                }
            }
            float tEnter = float.NegativeInfinity, tExit = float.PositiveInfinity;
            foreach (Vector3 l in axes)
            {
                float s = Vector3.Dot(a.Center - b.Center, l);
                float r = Radius(a, l) + Radius(b, l);
                float v = Vector3.Dot(dir, l);
                if (Math.Abs(v) < 1e-9f)
                {
                    if (Math.Abs(s) > r)
                        return false;
                    continue;
                }
                float t1 = (-r - s) / v;
                float t2 = (r - s) / v;
                if (t1 > t2)
                    (t1, t2) = (t2, t1);
                if (t1 > tEnter)
                    tEnter = t1;
                tExit = Math.Min(tExit, t2);
            }
            if (tEnter > tExit || tEnter < 0 || tEnter > maxDistance)
                return false;
            Quaternion inv = Quaternion.Inverse(b.Rotation);
            Vector3 p = inv * (a.Center + dir * tEnter - b.Center);
            for (int i = 0; i < 3; i++)
                p[i] = Mathf.Clamp(p[i], -b.Half[i], b.Half[i]);
            hit.point = b.Center + b.Rotation * p;
            hit.distance = tEnter;
            return true;
        }

        private static float Radius(Box box, Vector3 l) =>
            box.Half.x * Math.Abs(Vector3.Dot(box.Axis(0), l)) + box.Half.y * Math.Abs(Vector3.Dot(box.Axis(1), l))
            + box.Half.z * Math.Abs(Vector3.Dot(box.Axis(2), l));
    }

    public class Collider2D : Behaviour
    {
    }
}
