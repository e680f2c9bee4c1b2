// Stands in for UnityEngine.Animator, AnimatorStateInfo, AnimationCurve, Keyframe, Animation, AnimationState
// and ParticleSystem. There are no clips: an Animator keeps its parameters and the states a test or owner
// gives it through the stand-in's own API:
//   animator.SetState(layer, new AnimatorStateInfo("Base Layer.Open", "Tag", normalizedTime, length, loop), next)
//   animator.SetLayers("Base Layer", "Face")    (layer names; layerCount follows)
//   animation.AddState("Open", 1.5f)            (a clip of that length)
// Each Engine.Step advances the normalizedTime of enabled animators' states with a length (by
// dt * speed / length) and the time of playing Animation states (stopping non-looping ones at their end).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal float _normalizedTime;

        /// <summary>
        /// The stand-in's own: name is a full path ("Base Layer.Open") or a state name (then taken as in
        /// "Base Layer"); length in seconds.
        /// </summary>
        public AnimatorStateInfo(string name, string tag = "", float normalizedTime = 0f, float length = 1f, bool loop = false)
        {
            var full = name.Contains(".") ? name : "Base Layer." + name;
            fullPathHash = Animator.StringToHash(full);
            shortNameHash = Animator.StringToHash(full.Substring(full.LastIndexOf('.') + 1));
            tagHash = Animator.StringToHash(tag ?? "");
            _normalizedTime = normalizedTime;
            this.length = length;
            this.loop = loop;
            speed = 1f;
        }

        internal AnimatorStateInfo(int hash)
        {
            this = default(AnimatorStateInfo);
            fullPathHash = hash;
            shortNameHash = hash;
            speed = 1f;
        }

        public int fullPathHash { get; }
        public int shortNameHash { get; }
        public int tagHash { get; }
        public float normalizedTime => _normalizedTime;
        public float length { get; }
        public bool loop { get; }
        public float speed { get; }

        public bool IsName(string name)
        {
            var hash = Animator.StringToHash(name);
            return hash == fullPathHash || hash == shortNameHash;
        }
    }

    public class Animator : Behaviour
    {
        private static readonly List<Animator> Live = new List<Animator>();
        private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();
        private readonly List<AnimatorStateInfo[]> _layers = new List<AnimatorStateInfo[]>();
        private string[] _layerNames;

        static Animator()
        {
            Engine.Frame += Tick;
            Engine.Resetting += Live.Clear;
        }

        public Animator()
        {
            SetLayers("Base Layer");
            Live.Add(this);
        }

        public float speed { get; set; } = 1f;

        public int layerCount => _layerNames.Length;

        /// <summary>Stable hash (FNV-1a) of the string, as the stand-in's state names and tags use it.</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                var h = (int)2166136261;
                foreach (var c in name)
                {
                    h = (h ^ c) * 16777619;
                }
                return h;
            }
        }

        public void SetBool(string name, bool value) => _parameters[name] = value;

        public bool GetBool(string name) => _parameters.TryGetValue(name, out var v) && v is bool b && b;

        public void SetInteger(string name, int value) => _parameters[name] = value;

        public int GetInteger(string name) => _parameters.TryGetValue(name, out var v) && v is int i ? i : 0;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            var l = layer < 0 ? 0 : layer;
            var full = stateName.Contains(".") ? stateName : _layerNames[l] + "." + stateName;
            var current = _layers[l][0];
            if (current.fullPathHash != StringToHash(full))
            {
                current = new AnimatorStateInfo(full, "", 0f, 0f);
            }
            PlayState(l, current, normalizedTime);
        }

        /// <summary>Plays the state of that full path or short name hash; the current state stays if it is that one.</summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            var l = layer < 0 ? 0 : layer;
            var current = _layers[l][0];
            if (current.fullPathHash != stateNameHash && current.shortNameHash != stateNameHash)
            {
                current = new AnimatorStateInfo(stateNameHash);
            }
            PlayState(l, current, normalizedTime);
        }

        private void PlayState(int layer, AnimatorStateInfo state, float normalizedTime)
        {
            if (!float.IsNegativeInfinity(normalizedTime))
            {
                state._normalizedTime = normalizedTime;
            }
            _layers[layer][0] = state;
            _layers[layer][1] = new AnimatorStateInfo(0);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => _layers[layerIndex][0];

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => _layers[layerIndex][1];

        public bool IsInTransition(int layerIndex) => _layers[layerIndex][1].fullPathHash != 0;

        /// <summary>The stand-in's own: names the layers (layerCount becomes their number).</summary>
        public void SetLayers(params string[] layerNames)
        {
            _layerNames = layerNames;
            while (_layers.Count < layerNames.Length)
            {
                _layers.Add(new[] { new AnimatorStateInfo(0), new AnimatorStateInfo(0) });
            }
        }

        /// <summary>The stand-in's own: sets the layer's current state and the state it moves to (null: no transition).</summary>
        public void SetState(int layer, AnimatorStateInfo current, AnimatorStateInfo? next = null)
        {
            _layers[layer][0] = current;
            _layers[layer][1] = next ?? new AnimatorStateInfo(0);
        }

        private static void Tick(float dt)
        {
            Live.RemoveAll(a => a._destroyed);
            foreach (var a in Live.Where(a => a.gameObject != null && a.enabled && a.gameObject.activeInHierarchy).ToList())
            {
                foreach (var layer in a._layers)
                {
                    for (var i = 0; i < 2; i++)
                    {
                        if (layer[i].length > 0f)
                        {
                            layer[i]._normalizedTime += dt * a.speed * layer[i].speed / layer[i].length;
                        }
                    }
                }
            }
        }
    }

    public struct Keyframe
    {
        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }

        public float time { get; set; }
        public float value { get; set; }
    }

    /// <summary>Evaluates linearly between keys, clamped to the first and last key.</summary>
    [Serializable]
    public class AnimationCurve
    {
        private Keyframe[] _keys;

        public AnimationCurve() : this(new Keyframe[0])
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            _keys = (keys ?? new Keyframe[0]).OrderBy(k => k.time).ToArray();
        }

        public float Evaluate(float time)
        {
            if (_keys.Length == 0)
            {
                return 0f;
            }
            if (time <= _keys[0].time)
            {
                return _keys[0].value;
            }
            for (var i = 1; i < _keys.Length; i++)
            {
                if (time <= _keys[i].time)
                {
                    var a = _keys[i - 1];
                    var b = _keys[i];
                    return a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
                }
            }
            return _keys[_keys.Length - 1].value;
        }
    }

    public class AnimationState
    {
        public string name { get; internal set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float length { get; internal set; }
        public bool loop { get; set; }
        public bool enabled { get; set; }
    }

    /// <summary>Legacy animation: the states added through the stand-in's own AddState; the first is the default clip.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        private static readonly List<Animation> Live = new List<Animation>();
        private readonly List<AnimationState> _states = new List<AnimationState>();

        static Animation()
        {
            Engine.Frame += Tick;
            Engine.Resetting += Live.Clear;
        }

        public Animation()
        {
            Live.Add(this);
        }

        public AnimationState this[string name] => _states.FirstOrDefault(s => s.name == name);

        public bool isPlaying => _states.Any(s => s.enabled);

        /// <summary>The stand-in's own: adds a clip of that length.</summary>
        public AnimationState AddState(string name, float length, bool loop = false)
        {
            var s = new AnimationState { name = name, length = length, loop = loop };
            _states.Add(s);
            return s;
        }

        /// <summary>Plays the default (first) clip from its start; false without clips.</summary>
        public bool Play() => _states.Count > 0 && Play(_states[0].name);

        public bool Play(string animation)
        {
            var s = this[animation];
            if (s == null)
            {
                return false;
            }
            foreach (var other in _states)
            {
                other.enabled = false;
            }
            s.time = 0f;
            s.enabled = true;
            return true;
        }

        public void Stop()
        {
            foreach (var s in _states)
            {
                s.enabled = false;
                s.time = 0f;
            }
        }

        public IEnumerator GetEnumerator() => _states.GetEnumerator();

        private static void Tick(float dt)
        {
            Live.RemoveAll(a => a._destroyed);
            foreach (var a in Live.Where(a => a.gameObject != null && a.enabled && a.gameObject.activeInHierarchy).ToList())
            {
                foreach (var s in a._states.Where(s => s.enabled))
                {
                    s.time += dt * s.speed;
                    if (!s.loop && s.time >= s.length)
                    {
                        s.time = 0f;
                        s.enabled = false;
                    }
                }
            }
        }
    }

    /// <summary>Emits nothing; Play sets it playing until Stop (children too when asked).</summary>
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play(bool withChildren = true)
        {
            foreach (var p in Systems(withChildren))
            {
                p.isPlaying = true;
            }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (var p in Systems(withChildren))
            {
                p.isPlaying = false;
            }
        }

        public void Clear(bool withChildren = true)
        {
        }

        private IEnumerable<ParticleSystem> Systems(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    }
}
