// Stands in for UnityEngine.Events: UnityEvent (no member is called) and UnityEvent<T0> with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Empty in this stub, unlike Unity's UnityEvent, which has AddListener and Invoke.
    /// </summary>
    [Serializable]
    public class UnityEvent
    {
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized]
        private List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);

        public void RemoveListener(UnityAction<T0> call) => _listeners.Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (var l in _listeners.ToArray())
            {
                l(arg0);
            }
        }
    }
}
