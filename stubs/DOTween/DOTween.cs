// Stands in for DOTween (DG.Tweening): Tween, Tweener, TweenCallback and the shortcut extensions the
// game calls. A tween starts on the next Engine.Step, takes its start value then, moves the value on every
// Step (DOTween's default ease, OutQuad), and calls OnComplete once it reaches the end.
// A tween whose target was destroyed is dropped; Engine.Reset forgets every tween.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
        private static readonly List<Tween> Running = new List<Tween>();

        internal object _target;
        internal float _duration;
        internal float _elapsed;
        internal bool _started;
        internal TweenCallback _onComplete;
        private Action _begin;
        private Action<float> _apply;

        static Tween()
        {
            Engine.Frame += dt =>
            {
                foreach (var t in Running.ToArray())
                {
                    t.Advance(dt);
                }
            };
            Engine.Resetting += Running.Clear;
        }

        internal void Setup(object target, float duration, Action begin, Action<float> apply)
        {
            _target = target;
            _duration = duration;
            _begin = begin;
            _apply = apply;
            Running.Add(this);
        }

        private void Advance(float dt)
        {
            if (_target is UnityEngine.Object o && o == null)
            {
                Running.Remove(this);
                return;
            }
            if (!_started)
            {
                _started = true;
                _begin();
            }
            _elapsed += dt;
            var p = _duration <= 0f ? 1f : Math.Min(1f, _elapsed / _duration);
            _apply(1f - (1f - p) * (1f - p));
            if (p >= 1f)
            {
                Running.Remove(this);
                _onComplete?.Invoke();
            }
        }
    }

    public class Tweener : Tween
    {
        internal static Tweener To(object target, float duration, Action begin, Action<float> apply)
        {
            var t = new Tweener();
            t.Setup(target, duration, begin, apply);
            return t;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t._onComplete = action;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        private static Vector3 Lerp(Vector3 a, Vector3 b, float p) => a + (b - a) * p;

        /// <summary>
        /// This stub ignores snapping; in DOTween, passing true rounds the moved values to
        /// integers.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            var start = Vector3.zero;
            return Tweener.To(target, duration, () => start = target.position, p => target.position = Lerp(start, endValue, p));
        }

        /// <summary>
        /// This stub ignores snapping here too; in DOTween, passing true rounds the moved x value
        /// to an integer.
        /// </summary>
        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            var start = 0f;
            return Tweener.To(target, duration, () => start = target.position.x, p =>
            {
                var v = target.position;
                v.x = start + (endValue - start) * p;
                target.position = v;
            });
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            var start = Vector3.zero;
            var end = new Vector3(endValue, endValue, endValue);
            return Tweener.To(target, duration, () => start = target.localScale, p => target.localScale = Lerp(start, end, p));
        }

        /// <summary>Turns the shortest way to the local euler angles.</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            var start = Quaternion.identity;
            var end = Quaternion.Euler(endValue);
            return Tweener.To(target, duration, () => start = target.localRotation, p => target.localRotation = Quaternion.Slerp(start, end, p));
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            var start = Color.white;
            return Tweener.To(target, duration, () => start = target.color, p => target.color = new Color(start.r + (endValue.r - start.r) * p,
                start.g + (endValue.g - start.g) * p, start.b + (endValue.b - start.b) * p, start.a + (endValue.a - start.a) * p));
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            var start = 0f;
            return Tweener.To(target, duration, () => start = target.color.a, p =>
            {
                var c = target.color;
                c.a = start + (endValue - start) * p;
                target.color = c;
            });
        }
    }
}
