// Stands in for UnityEngine.Object: destroyed-equals-null, Destroy, Instantiate, FindObject(s)OfType.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool _destroyed;
        private string _name;

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() => _name;

        internal virtual void SetName(string value) => _name = value;

        public static implicit operator bool(Object o) => !IsNull(o);

        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
            {
                return IsNull(a) && IsNull(b);
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other)
        {
            return (other == null || other is Object) && this == (other as Object);
        }

        public override int GetHashCode() => base.GetHashCode();

        public override string ToString() => name + " (" + GetType().FullName + ")";

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;

        public static void Destroy(Object obj) => Engine.DestroyLater(obj);

        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                go.transform.root.gameObject._keepOnLoad = true;
            }
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, true);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        /// <summary>Copies the original's GameObject hierarchy (or the object itself); references inside it point at the copy.</summary>
        private static T Instantiate<T>(T original, Transform parent, bool keepWorld) where T : Object
        {
            var go = original as GameObject ?? (original as Component)?.gameObject;
            // A null original reaches MemberwiseClone below and throws NullReferenceException;
            // Unity throws ArgumentException for a null original.
            if (go == null)
            {
                var copy = (Object)original.MemberwiseClone();
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            var map = new Dictionary<Object, Object>();
            var root = CloneTree(go, parent, map);
            root.name = go.name + "(Clone)";
            if (keepWorld)
            {
                root.transform.position = go.transform.position;
                root.transform.rotation = go.transform.rotation;
            }
            foreach (var pair in map)
            {
                if (pair.Key is GameObject g)
                {
                    ((GameObject)pair.Value)._activeSelf = g.activeSelf;
                }
                else if (!(pair.Key is Transform))
                {
                    Serialized.CopyFields(pair.Key, pair.Value, map);
                }
            }
            if (root.activeInHierarchy)
            {
                Engine.Activate(root);
            }
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject go, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(go.name);
            copy._activeSelf = false;
            copy.layer = go.layer;
            copy.tag = go.tag;
            map[go] = copy;
            foreach (var c in go._components)
            {
                Component cc;
                if (c is Transform t)
                {
                    if (t is RectTransform)
                    {
                        copy.AddRectTransform();
                    }
                    cc = copy.transform;
                    cc.transform.CopyLocal(t);
                }
                else
                {
                    cc = copy.AddComponentRaw(c.GetType());
                    if (c is Behaviour b)
                    {
                        ((Behaviour)cc)._enabled = b._enabled;
                    }
                }
                map[c] = cc;
            }
            copy.transform.SetParent(parent, false);
            foreach (Transform child in go.transform)
            {
                CloneTree(child.gameObject, copy.transform, map);
            }
            return copy;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Engine.Live().Where(go => go.activeInHierarchy)
                .SelectMany(go => go._components.Cast<Object>().Prepend(go))
                .OfType<T>().Where(o => !o._destroyed).ToArray();
        }
    }
}
