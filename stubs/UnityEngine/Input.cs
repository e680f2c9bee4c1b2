// Stand-in for UnityEngine.Input, Touch and TouchPhase; the host sets the touches with Input.SetTouches.
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static Touch[] _touches = new Touch[0];

        static Input()
        {
            Engine.Resetting += () => _touches = new Touch[0];
        }

        public static Touch[] touches => _touches.ToArray();

        /// <summary>The stand-in's own: the touches of the current frame, kept until set again.</summary>
        public static void SetTouches(params Touch[] touches)
        {
            _touches = touches.ToArray();
        }
    }
}
