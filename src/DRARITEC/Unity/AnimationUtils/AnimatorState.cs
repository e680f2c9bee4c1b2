/*
 * Tracks one Animator state, keyed by its full path hash, and runs callbacks for it: enter and
 * leave handlers, handlers on every update, and handlers bound to a normalized time. A driver sets
 * AnimatorStateInfo each frame and calls Enter, Update and Leave. Update fires the timed handlers
 * whose time was crossed since the previous update, splitting the range when a looping state
 * wraps. Equality and hashing use only the full path hash, so any two instances for the same path
 * compare equal.
 */
using System;
using System.Collections.Generic;
using UnityEngine;



namespace DRARITEC.Unity.AnimationUtils
{
    public class AnimatorState
    {
        /// <summary>
        /// Holds one handler; a negative NormalizedTime marks it as running on every update.
        /// </summary>
        private class Entry
        {
            public Entry(Action handler)
            {
                NormalizedTime = -1.0f;
                Handler = handler;
            }

            public Entry(Action handler, float time)
            {
                NormalizedTime = time;
                Handler = handler;
            }

            public Action Handler { get; private set; }

            public float NormalizedTime { get; private set; }
        }

        private readonly List<Entry> _entries = new List<Entry>();

        private readonly List<Action> _enterHandlers = new List<Action>();

        private readonly List<Action> _leaveHandlers = new List<Action>();

        public AnimatorState(string fullPath, AnimationCurve curve)
        {
            FullPath = fullPath;
            SpeedCurve = curve;
            FullPathHash = Animator.StringToHash(fullPath);
            // Stays -1 until a driver copies the real tag from AnimatorStateInfo.
            TagHash = -1;
        }

        /// <summary>
        /// Used for states met at runtime without registration: there is no path text and no curve,
        /// so Speed is 1.
        /// </summary>
        public AnimatorState(AnimatorStateInfo stateInfo)
        {
            FullPath = "[UNKNOWN]";
            SpeedCurve = null;
            TagHash = stateInfo.tagHash;
            FullPathHash = stateInfo.fullPathHash;
        }

        public string FullPath { get; private set; }

        public int FullPathHash { get; private set; }

        public int TagHash { get; set; }

        public float LastUpdateTime { get; private set; }

        public AnimatorStateInfo AnimatorStateInfo { get; set; }

        public AnimationCurve SpeedCurve { get; private set; }

        public float Speed
        {
            get
            {
                // With no curve, speed is 1, so the Animator plays such a state at its normal speed
                // when speeds come from curves.
                return SpeedCurve == null ? 1 : SpeedCurve.Evaluate(AnimatorStateInfo.normalizedTime);
            }
        }

        public void AddHandlerEveryTick(Action handler)
        {
            _entries.Add(new Entry(handler));
        }

        public void AddEnterHandler(Action handler)
        {
            _enterHandlers.Add(handler);
        }

        public void AddLeaveHandler(Action handler)
        {
            _leaveHandlers.Add(handler);
        }

        public void AddHandler(float time, Action handler)
        {
            _entries.Add(new Entry(handler, time));
        }

        public bool HasHandler(Action handler)
        {
            return _entries.Exists(e => e.Handler == handler);
        }

        public void RemoveHandler(Action handler)
        {
            _entries.RemoveAll(e => e.Handler == handler);
        }

        public void RemoveEnterHandler(Action handler)
        {
            _enterHandlers.RemoveAll(h => h == handler);
        }

        public void RemoveLeaveHandler(Action handler)
        {
            _leaveHandlers.RemoveAll(h => h == handler);
        }

        public void Enter()
        {
            foreach (Action handler in _enterHandlers)
                handler();
        }

        /// <summary>
        /// Timed handlers fire over the range from the last update's normalized time up to the
        /// current one. For a looping state that time keeps growing past 1 with each cycle.
        /// </summary>
        public void Update()
        {
            if (AnimatorStateInfo.loop)
                FireStateEvents(LastUpdateTime, AnimatorStateInfo.normalizedTime);
            else
                FireStateEventsNoLoop(LastUpdateTime, AnimatorStateInfo.normalizedTime);

            LastUpdateTime = AnimatorStateInfo.normalizedTime;
        }

        public void Leave()
        {
            foreach (Action handler in _leaveHandlers)
                handler();
            // Reset so the next entry scans from the start of the clip.
            LastUpdateTime = 0.0f;
        }

        /// <summary>
        /// Maps a range of looping normalized times onto 0..1. From 0.9 to 1.2 it fires [0.9, 1)
        /// and then [0, 0.2). From 2.3 to 2.6 it subtracts 2 and fires [0.3, 0.6). From 2.9 to 3.1
        /// it subtracts 2 and recurses into the wrap case.
        /// </summary>
        private void FireStateEvents(float startTime, float endTime)
        {
            if (endTime <= 1.0f)
            {
                FireStateEventsNoLoop(startTime, endTime);
                return;
            }

            if (startTime <= 1.0f)
            {
                FireStateEventsNoLoop(startTime, 1.0f);
                FireStateEventsNoLoop(0.0f, endTime - (int)endTime);
            }
            else
            {
                endTime -= (int)startTime;
                startTime -= (int)startTime;
                FireStateEvents(startTime, endTime);
            }
        }

        /// <summary>
        /// A timed handler at t fires when startTime &lt;= t &lt; endTime. So a handler at 0.5
        /// fires once as time moves from 0.4 to 0.6, and not again from 0.6 to 0.8.
        /// </summary>
        private void FireStateEventsNoLoop(float startTime, float endTime)
        {
            // The loop runs over a copy, so handlers added or removed during it take effect on the
            // next update.
            var entries = _entries.ToArray();
            for (int i = 0, count = entries.Length; i < count; i++)
            {
                var entry = entries[i];
                if (entry.NormalizedTime < 0.0f)
                    entry.Handler();
                else if(startTime <= entry.NormalizedTime && entry.NormalizedTime < endTime)
                    entry.Handler();
            }
        }

        /// <summary>
        /// Two states are equal whenever their full path hashes match, which lets List.Contains in
        /// AnimatorStateHandler match states by path.
        /// </summary>
        protected bool Equals(AnimatorState other)
        {
            return FullPathHash == other.FullPathHash;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return Equals((AnimatorState)obj);
        }

        public override int GetHashCode()
        {
            return FullPathHash;
        }

        /// <summary>
        /// object.Equals handles null on either side before calling the override.
        /// </summary>
        public static bool operator ==(AnimatorState left, AnimatorState right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(AnimatorState left, AnimatorState right)
        {
            return !object.Equals(left, right);
        }
    }
}
