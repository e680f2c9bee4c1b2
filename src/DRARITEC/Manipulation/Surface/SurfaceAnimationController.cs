/*
 * Starts, for each character placed on the plane, a coroutine that keeps switching its body state
 * to a random entry of states, and stops it on release. Start subscribes to the plane's place and
 * release events, and OnDestroy removes both handlers. The running enumerator is kept per object
 * in _animationChanges, so OnRelease can stop the same coroutine it started.
 */
using System.Collections;
using System.Collections.Generic;
using DRARITEC.Animation;
using DRARITEC.Manipulation.Controllers;
using DRARITEC.Unity.Extensions;
using UnityEngine;
using Random = UnityEngine.Random;

namespace DRARITEC.Manipulation.Surface
{
    [RequireComponent(typeof(ARPlane))]
    public class SurfaceAnimationController : MonoBehaviour
    {
        public CharacterBodyState[] states;
        private ARPlane _holder;
        public int SecondsTOChangeState = 1;
        /// <summary>
        /// Holds one entry per placed object between its place and release. Add throws if the same
        /// object is placed again before it is released.
        /// </summary>
        private Dictionary<MovableObject, IEnumerator> _animationChanges = new Dictionary<MovableObject, IEnumerator>();
        void Start()
        {
            _holder = GetComponent<ARPlane>();
            _holder.OnPlaceEvent += OnPlace;
            _holder.OnReleaseEvent += OnRelease;
        }
 
        public IEnumerator RandomAnimation(MovableObject movable)
        {
            var controller = movable.GetComponent<CharacterAnimationController>();
            // Without a controller the coroutine ends at once, but its dictionary entry stays
            // until release.
            if (!controller) yield break;
            while (true)
            {
                // The int overload's max is exclusive, so with three states the index is 0, 1 or
                // 2.
                var newStateIndex = Random.Range(0, states.Length);
                Debug.Log(newStateIndex);
                controller.SetBodyState(states[newStateIndex]);
                yield return new WaitForSeconds(SecondsTOChangeState);
            }

        }

        public void InitStateChanger(MovableObject movable)
        {
            if (states == null || states.Length == 0)
            {
                return;
            }
            var change = RandomAnimation(movable);
            _animationChanges.Add(movable, change);
            StartCoroutine(change);
        }

        void OnDestroy()
        {
            _holder.OnPlaceEvent -= OnPlace;
            _holder.OnReleaseEvent -= OnRelease;
        }

        void OnPlace(MovableObject movableObject)
        {
            if(movableObject is CharacterMovableObject)
                InitStateChanger(movableObject);
        }

        void OnRelease(MovableObject movableObject)
        {
            if (_animationChanges.ContainsKey(movableObject))
            {
                StopCoroutine(_animationChanges[movableObject]);
                _animationChanges.Remove(movableObject);
            }
        }
    }
}
