using System;
using UnityEngine;

namespace QuaroLor
{
    /// <summary>
    /// Tells when the interval since the last show has passed; before the first show it always has
    /// </summary>
    internal class BannerTimer
    {
        private float _lastReset = float.NegativeInfinity;

        public TimeSpan Timeout { private get; set; }

        public bool TimeToShow()
        {
            return Time.realtimeSinceStartup - _lastReset >= Timeout.TotalSeconds;
        }

        public void Reset()
        {
            _lastReset = Time.realtimeSinceStartup;
        }
    }
}
