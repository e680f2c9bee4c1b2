// The stand-in's own frame loop (Unity's player loop): object registry, lifecycle messages by reflection,
// coroutines, pending destroys; plus UnityEngine.Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }

        public static float deltaTime { get; internal set; }

        /// <summary>Advanced by Engine.Step's deltaTime, like time.</summary>
        public static float realtimeSinceStartup => time;
    }

    /// <summary>
    /// Plays Unity's part: Step runs one frame, Reset forgets the whole scene.
    /// Exceptions thrown by the game's messages and coroutines are passed on to the caller.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static string SceneName = "";
        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<Object> _pending = new List<Object>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static int _frame;
        private static double _time;

        /// <summary>Raised once per Step after Update and the coroutines, with the frame's deltaTime (DOTween, Animator).</summary>
        public static event Action<float> Frame;

        /// <summary>Raised at the start of Reset.</summary>
        public static event Action Resetting;

        /// <summary>
        /// One frame: pending destroys, Time, Start (once), FixedUpdate, Update, coroutines, Frame, LateUpdate,
        /// OnGUI, coroutines waiting for the end of the frame, pending destroys.
        /// </summary>
        public static void Step(float deltaTime = 0.02f)
        {
            DestroyPending();
            _frame++;
            _time += deltaTime;
            Time.deltaTime = deltaTime;
            Time.time = (float)_time;
            foreach (var b in Running())
            {
                if (!b._started)
                {
                    b._started = true;
                    Send(b, "Start");
                }
            }
            // FixedUpdate runs exactly once per Step here, whatever deltaTime is, unlike Unity,
            // which runs it zero or more times per frame on a fixed timestep.
            Message("FixedUpdate");
            Message("Update");
            RunCoroutines(false);
            Frame?.Invoke(deltaTime);
            Message("LateUpdate");
            // OnGUI is sent once per Step here, unlike Unity, which sends it once per GUI event,
            // usually more than once in a frame.
            Message("OnGUI");
            RunCoroutines(true);
            DestroyPending();
        }

        /// <summary>Forgets every object, coroutine, the time, touches, the active scene and the platform settings.</summary>
        public static void Reset()
        {
            Resetting?.Invoke();
            foreach (var go in _objects)
            {
                go._destroyed = true;
                go._components.ForEach(c => c._destroyed = true);
            }
            _objects.Clear();
            _pending.Clear();
            Coroutines.Clear();
            _frame = 0;
            _time = 0;
            Time.deltaTime = 0;
            Time.time = 0;
            SceneName = "";
            Input.SetTouches();
            Application.ResetState();
            Resources.Cache.Clear();
            UnityDI.SceneObjectBinding.SceneObject.SceneContainer = null;
        }

        /// <summary>The application goes to the background (true) or comes back: OnApplicationPause to every script.</summary>
        public static void Pause(bool paused)
        {
            foreach (var b in Running())
            {
                Send(b, "OnApplicationPause", paused);
            }
        }

        internal static void Register(GameObject go) => _objects.Add(go);

        internal static IEnumerable<GameObject> Live() => _objects.Where(g => !g._destroyed);

        private static IEnumerable<MonoBehaviour> Running()
        {
            return Live().SelectMany(g => g._components.OfType<MonoBehaviour>()).ToArray()
                .Where(b => !b._destroyed && b._awoken && b._enabled && b.gameObject.activeInHierarchy);
        }

        private static void Message(string name)
        {
            foreach (var b in Running())
            {
                if (b._started)
                {
                    Send(b, name);
                }
            }
        }

        /// <summary>Calls the named method (any access, inherited too) if the component's class declares one.</summary>
        internal static bool Send(Component c, string name, params object[] args)
        {
            var key = (c.GetType(), name, args.Length);
            if (!_methods.TryGetValue(key, out var m))
            {
                for (var t = key.Item1; m == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length);
                }
                _methods[key] = m;
            }
            if (m?.Invoke(c, BindingFlags.DoNotWrapExceptions, null, args, null) is IEnumerator routine)
            {
                ((MonoBehaviour)c).StartCoroutine(routine);
            }
            return m != null;
        }

        /// <summary>Awake once, then OnEnable if enabled, for a component whose object is active.</summary>
        internal static void Awaken(Component c)
        {
            if (c._destroyed)
            {
                return;
            }
            if (!c._awoken)
            {
                c._awoken = true;
                if (c is MonoBehaviour)
                {
                    Send(c, "Awake");
                }
            }
            if (c is Behaviour b && b._enabled && !b._onEnabled && !b._destroyed && b.gameObject.activeInHierarchy)
            {
                b._onEnabled = true;
                if (b is MonoBehaviour)
                {
                    Send(b, "OnEnable");
                }
            }
        }

        internal static void Disable(Behaviour b)
        {
            if (b._onEnabled)
            {
                b._onEnabled = false;
                if (b is MonoBehaviour)
                {
                    Send(b, "OnDisable");
                }
            }
        }

        internal static void Activate(GameObject go)
        {
            foreach (var c in go._components.ToArray())
            {
                Awaken(c);
            }
            foreach (var child in go.transform._children.ToArray())
            {
                if (child.gameObject.activeInHierarchy)
                {
                    Activate(child.gameObject);
                }
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go._components.ToArray())
            {
                if (c is Behaviour b)
                {
                    Disable(b);
                }
                (c as MonoBehaviour)?.StopAllCoroutines();
            }
            foreach (var child in go.transform._children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    Deactivate(child.gameObject);
                }
            }
        }

        internal static void DestroyLater(Object obj)
        {
            if (obj && !_pending.Contains(obj))
            {
                _pending.Add(obj);
            }
        }

        private static void DestroyPending()
        {
            while (_pending.Count > 0)
            {
                var list = _pending.ToArray();
                _pending.Clear();
                foreach (var o in list)
                {
                    DestroyNow(o);
                }
            }
        }

        /// <summary>OnDisable and OnDestroy (if it was awake) for each component, children first.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (!obj)
            {
                return;
            }
            _pending.Remove(obj);
            if (obj is GameObject go)
            {
                foreach (var child in go.transform._children.ToArray())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (var c in go._components.ToArray())
                {
                    Kill(c);
                }
                go.transform._parent?._children.Remove(go.transform);
                _objects.Remove(go);
                go._destroyed = true;
            }
            else if (obj is Component c)
            {
                if (c is Transform)
                {
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    return;
                }
                Kill(c);
                c.gameObject._components.Remove(c);
            }
            else
            {
                obj._destroyed = true;
            }
        }

        private static void Kill(Component c)
        {
            if (c is Behaviour b)
            {
                Disable(b);
            }
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                if (c._awoken)
                {
                    Send(c, "OnDestroy");
                }
            }
            c._destroyed = true;
        }

        internal static void LoadScene(string name)
        {
            // The old scene's roots are destroyed at once and no objects of the new scene are
            // made, unlike Unity, whose LoadScene finishes in the next frame and builds the new
            // scene's objects.
            SceneName = name;
            foreach (var root in Live().Where(g => g.transform.parent == null && !g._keepOnLoad).ToArray())
            {
                DestroyNow(root);
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in Coroutines.ToArray())
            {
                if (!co.Done && (co.Wait is WaitForEndOfFrame) == endOfFrame && (endOfFrame || co.Frame < _frame) && Ready(co))
                {
                    Advance(co);
                }
            }
            Coroutines.RemoveAll(c => c.Done);
        }

        private static bool Ready(Coroutine co)
        {
            switch (co.Wait)
            {
                case WaitForSeconds _:
                    return _time + 1e-6 >= co.ResumeAt;
                case Coroutine other:
                    return other.Done;
                default:
                    return true;
            }
        }

        /// <summary>Runs the coroutine to its next yield; a yielded IEnumerator (also WWW, UnityWebRequestAsyncOperation) runs nested.</summary>
        internal static void Advance(Coroutine co)
        {
            co.Frame = _frame;
            while (!co.Done)
            {
                var top = co.Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch
                {
                    co.Done = true;
                    throw;
                }
                if (co.Done)
                {
                    return;
                }
                if (!more)
                {
                    co.Stack.Pop();
                    co.Done = co.Stack.Count == 0;
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.Stack.Push(nested);
                    continue;
                }
                co.Wait = y;
                if (y is WaitForSeconds w)
                {
                    co.ResumeAt = _time + w.Seconds;
                }
                return;
            }
        }
    }
}
