/*
 * Drives AnimatorState objects from an Animator: the caller registers per-path and per-tag
 * callbacks, then calls Update once per frame. For each layer, Update reads the current state and,
 * during a transition, the next one. It compares them with the states seen on that layer last
 * frame, runs leave callbacks for states that dropped out and enter callbacks for new ones, then
 * updates each state so its timed handlers fire. When speed curves are given, the Animator's speed
 * is set from the active state's curve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRARITEC.Generic.Monads;
using UnityEngine;



namespace DRARITEC.Unity.AnimationUtils
{
    public class AnimatorStateHandler
    {
        /// <summary>
        /// A tag callback, matched by hash against a state's TagHash.
        /// </summary>
        private class TaggedHandler
        {
            public TaggedHandler(string tag, Action handler)
            {
                Handler = handler;
                TagHash = Animator.StringToHash(tag);
            }
            public int TagHash { get; private set; }

            public Action Handler { get; private set; }
        }

        private readonly Animator _animator;

        private readonly Dictionary<int, AnimatorState> _states = new Dictionary<int, AnimatorState>();

        /// <summary>
        /// Caches bool parameters written through the indexer; the Animator is not read back.
        /// </summary>
        private readonly Dictionary<string, bool> _flags = new Dictionary<string, bool>();

        private readonly List<TaggedHandler> _taggedEnterHandlers = new List<TaggedHandler>();

        private readonly List<TaggedHandler> _taggedLeaveHandlers = new List<TaggedHandler>();

        private readonly bool _updateSpeedFromCurves;

        /// <summary>
        /// Each curve seeds a state under the hash of its AnimationName. Two curves with the same
        /// name make Dictionary.Add throw ArgumentException.
        /// </summary>
        public AnimatorStateHandler(Animator animator, List<SpeedCurveParameters> curves = null)
        {
            _animator = animator;

            curves?.ForEach(c => _states.Add(Animator.StringToHash(c.AnimationName),
                new AnimatorState(c.AnimationName, c.Curve)));

            // Even an empty list turns on curve speed, so states without a curve will set speed to
            // 1.
            if (curves != null)
                _updateSpeedFromCurves = true;
        }

        public Animator Animator
        {
            get { return _animator; }
        }

        public event Action<Animator, int> OnTransitionBegin;

        /// <summary>
        /// Per layer index, holds the states processed on the previous Update, used to detect
        /// entries and exits.
        /// </summary>
        private Dictionary<int, List<AnimatorState>> _lastStates = new Dictionary<int, List<AnimatorState>>();

        /// <summary>
        /// Reading returns the last value set here, or false if never set, not the Animator's
        /// current parameter value. Setting updates both.
        /// </summary>
        public bool this[string flagName]
        {
            get
            {
                bool value;
                return !_flags.TryGetValue(flagName, out value) ? false : value;
            }
            set
            {
                _flags[flagName] = value;
                _animator.SetBool(flagName, value);
            }
        }

        public void AddTaggedEnterHandler(string tag, Action handler)
        {
            _taggedEnterHandlers.Add(new TaggedHandler(tag, handler));
        }

        public void AddTaggedLeaveHandler(string tag, Action handler)
        {
            _taggedLeaveHandlers.Add(new TaggedHandler(tag, handler));
        }

        /// <summary>
        /// The Add methods create the state on first use with no curve, so handlers can be
        /// registered before the Animator ever reaches that state.
        /// </summary>
        public void AddHandlerEveryTick(string fullPath, Action handler)
        {
            var fullPathHash = Animator.StringToHash(fullPath);

            if (!_states.ContainsKey(fullPathHash))
                _states.Add(fullPathHash, new AnimatorState(fullPath, null));

            _states[fullPathHash].AddHandlerEveryTick(handler);
        }

        public void AddEnterHandler(string fullPath, Action handler)
        {
            var fullPathHash = Animator.StringToHash(fullPath);

            if (!_states.ContainsKey(fullPathHash))
                _states.Add(fullPathHash, new AnimatorState(fullPath, null)); 

            _states[fullPathHash].AddEnterHandler(handler);
        }

        public void AddLeaveHandler(string fullPath, Action handler)
        {
            var fullPathHash = Animator.StringToHash(fullPath);

            if (!_states.ContainsKey(fullPathHash))
                _states.Add(fullPathHash, new AnimatorState(fullPath, null));

            _states[fullPathHash].AddLeaveHandler(handler);
        }

        public void AddHandler(string fullPath, Action handler, float normalizedTime)
        {
            var fullPathHash = Animator.StringToHash(fullPath);

            if (!_states.ContainsKey(fullPathHash))
                _states.Add(fullPathHash, new AnimatorState(fullPath, null));

            _states[fullPathHash].AddHandler(normalizedTime, handler);
        }

        public bool HasHandler(string fullPath, Action handler)
        {
            var fullPathHash = Animator.StringToHash(fullPath);

            AnimatorState state;
            if(!_states.TryGetValue(fullPathHash, out state))
                return false;

            return state.HasHandler(handler);
        }

        /// <summary>
        /// The path must already have a state from an Add method or from Update, since the
        /// dictionary indexer throws KeyNotFoundException otherwise.
        /// </summary>
        public void RemoveHandler(string fullPath, Action handler)
        {
            var fullPathHash = Animator.StringToHash(fullPath);

            _states[fullPathHash].RemoveHandler(handler);
        }

        public void RemoveEnterHandler(string fullPath, Action handler)
        {
            var fullPathHash = Animator.StringToHash(fullPath);

            _states[fullPathHash].RemoveEnterHandler(handler);
        }

        public void RemoveLeaveHandler(string fullPath, Action handler)
        {
            var fullPathHash = Animator.StringToHash(fullPath);

            _states[fullPathHash].RemoveLeaveHandler(handler);
        }

        public void Update()
        {
            if (_animator != null)
            {
                // Animator.speed is one value for the whole Animator, so with curves on, the last
                // layer processed sets the speed each frame.
                for (var i = 0; i < _animator.layerCount; i++)
                {
                    var currentState = GetCurrentAnimatorState(i);
                    var nextState = GetNextAnimatorState(i);

                    var statesToProcess = new List<AnimatorState> {currentState};

                    // During a transition the speed follows the state being entered. A next state
                    // with no registered entry is null and is skipped.
                    if (nextState != null)
                    {
                        statesToProcess.Add(nextState);
                        UpdateSpeed(nextState);
                    }
                    else
                        UpdateSpeed(currentState);

                    if (!_lastStates.ContainsKey(i))
                        _lastStates[i] = new List<AnimatorState>(0);

                    // Leave runs before enter, so a state that drops out is closed before the new
                    // one starts. Tagged callbacks run before the state's own.
                    foreach (var animatorState in _lastStates[i])
                    {
                        if (statesToProcess.Contains(animatorState))
                            continue;

                        _taggedLeaveHandlers.Where(h => h.TagHash == animatorState.TagHash)
                            .ForEach(h => h.Handler());

                        animatorState.Leave();
                    }

                    {
                        var isNewState = false;

                        foreach (var animatorState in statesToProcess)
                        {
                            // On the first Update for a layer the previous list is empty, so the
                            // current state counts as entered and OnTransitionBegin fires.
                            if (_lastStates[i].Contains(animatorState))
                                continue;

                            _taggedEnterHandlers.Where(h => h.TagHash == animatorState.TagHash)
                                .ForEach(h => h.Handler());

                            animatorState.Enter();

                            isNewState = true;
                        }

                        // Raised at most once per layer per Update, however many states were
                        // entered.
                        if (isNewState && OnTransitionBegin != null)
                        {
                            OnTransitionBegin(_animator, i);
                        }
                    }

                    foreach (var animatorState in statesToProcess)
                    {
                        animatorState.Update();
                    }

                    // A new list is stored each frame, so the comparison next frame sees exactly
                    // this frame's states.
                    _lastStates[i] = statesToProcess;
                }
            }
        }

        /// <summary>
        /// Unknown current states are added under the state info's hash, so later frames reuse the
        /// same object. Known states get fresh info and tag each frame.
        /// </summary>
        private AnimatorState GetCurrentAnimatorState(int layer)
        {
            var info = _animator.GetCurrentAnimatorStateInfo(layer);

            AnimatorState state;
            if (_states.TryGetValue(info.fullPathHash, out state))
            {
                state.AnimatorStateInfo = info;
                state.TagHash = info.tagHash;
                return state;
            }

            var newState = new AnimatorState(info);
            _states.Add(info.fullPathHash, newState);

            return newState;
        }

        /// <summary>
        /// Unlike the current state, an unregistered next state is not added and yields null.
        /// </summary>
        private AnimatorState GetNextAnimatorState(int layer)
        {
            if (!_animator.IsInTransition(layer))
                return null;

            var info = _animator.GetNextAnimatorStateInfo(layer);

            AnimatorState state;
            if (_states.TryGetValue(info.fullPathHash, out state))
            {
                state.AnimatorStateInfo = info;
                state.TagHash = info.tagHash;
                return state;
            }

            return null;
        }

        private void UpdateSpeed(AnimatorState state)
        {
            if (_updateSpeedFromCurves)
                _animator.speed = state.Speed;
        }

        private float GetDecimalFraction(float floatValue)
        {
            if (floatValue > 1.0f)
                return floatValue - (int)floatValue;
            return floatValue;
        }
    }
}
