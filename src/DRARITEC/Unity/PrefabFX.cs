/*
 * Drives an effect made of child particle systems, legacy Animations, Animators and IControlableFX
 * components as one unit. Play caches those components and starts them, and Update then polls
 * every frame. Once all report finished, it clears IsPlaying, pushes the GameObject to the pool
 * manager given to Play if it is registered there, and raises FinishedPlaying. Stop halts
 * everything and runs that check at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRARITEC.Generic.Extensions;
using UnityEngine;
using DRARITEC.Unity.ObjectPool;

namespace DRARITEC.Unity
{
	using Animation = UnityEngine.Animation;

	public class PrefabFX : MonoBehaviour
	{
		#region Cached

		/// <summary>
		/// Filled lazily by FillLists only while empty, so later plays reuse them until Play(true,
		/// …) clears and rescans.
		/// </summary>
		private readonly List<ParticleSystem> _cachedParticleSystems = new List<ParticleSystem>();
		private readonly List<Animation> _cachedAnimations = new List<Animation>();
		private readonly List<Animator> _cachedAnimators = new List<Animator>();
		private readonly List<IControlableFX> _cachedFXs = new List<IControlableFX>();

		#endregion
        
		protected bool _isPlaying;
		[SerializeField]
		private string _animatorState;
		[SerializeField]
		private bool _autostart;
		private int _animatorStateId;
		private IPoolManager _poolManager;
		public virtual event Action<PrefabFX> FinishedPlaying;
		public bool IsPlaying { get { return _isPlaying; } }

		public void Play(IPoolManager poolManager = null)
		{
			Play(false, poolManager);
		}

		public void Play(bool rescan, IPoolManager poolManager = null)
		{
      gameObject.SetActive(true);
      if (rescan)
			{
				ClearLists();
			}
			FillLists();
			// An empty _animatorState gives 0, which makes each Animator restart its current
			// layer-0 state instead of a named one.
			_animatorStateId = !_animatorState.IsNotEmpty() ? 0 : Animator.StringToHash(_animatorState);
			foreach (var p in _cachedParticleSystems)
			{
				p.Play(true);
			}
			foreach (var a in _cachedAnimations)
			{
				a.Play();
			}
			foreach (var fx in _cachedFXs)
			{
				fx.Play();
			}
			foreach (var anim in _cachedAnimators)
			{
				anim.enabled = true;
				// Layer 0, normalized time 0: the state restarts from its beginning.
				anim.Play(_animatorStateId == 0 ? anim.GetCurrentAnimatorStateInfo(0).fullPathHash : _animatorStateId, 0, 0);
			}
      _isPlaying = true;
		  _poolManager = poolManager;
		}

		/// <summary>
		/// Unlike Play(bool), this overload neither activates the GameObject nor starts particle
		/// systems and IControlableFX; it only scales and starts animations.
		/// </summary>
		public void Play(float speedFactor, IPoolManager poolManager = null)
		{
			FillLists();
			_animatorStateId = !_animatorState.IsNotEmpty() ? 0 : Animator.StringToHash(_animatorState);

			foreach (var clip in _cachedAnimations)
			{
				foreach (AnimationState state in clip)
				{
					// Speeds are multiplied, not set, so they compound across calls: a factor of 2
					// applied twice leaves speed at 4 times the original.
					state.speed *= speedFactor;
				}
				clip.Play();
			}
			
			foreach (var anim in _cachedAnimators)
			{
				anim.enabled = true;
				anim.speed *= speedFactor;
				anim.Play(_animatorStateId == 0 ? anim.GetCurrentAnimatorStateInfo(0).fullPathHash : _animatorStateId, 0, 0);
			}

			_isPlaying = true;
			_poolManager = poolManager;
		}

		public void Stop(bool clear)
		{
			if (_isPlaying)
			{
				foreach (ParticleSystem p in _cachedParticleSystems)
				{
					p.Stop();
					if (clear)
					{
						p.Clear();
					}
				}
				foreach (var anim in _cachedAnimators)
				{
					// Disabling animators satisfies their finish condition in Update.
					anim.enabled = false;
				}
				foreach (var anim in _cachedAnimations)
				{
					anim.Stop();
				}
				foreach (var f in _cachedFXs)
				{
					f.Stop(clear);
				}
				// Runs the finish check right away, so pooling and FinishedPlaying can happen
				// within Stop.
				Update();
			}
		}

		private void ClearLists()
		{
			_cachedParticleSystems.Clear();
			_cachedAnimations.Clear();
			_cachedFXs.Clear();
			_cachedAnimators.Clear();
		}

		private void FillLists()
		{
			if (!_cachedParticleSystems.Any())
			{
				_cachedParticleSystems.AddRange(GetComponentsInChildren<ParticleSystem>(true));
			}
			if (!_cachedAnimations.Any())
			{
				_cachedAnimations.AddRange(GetComponentsInChildren<Animation>(true));
			}
			if (!_cachedFXs.Any())
			{
				_cachedFXs.AddRange(GetComponentsInChildren(typeof (IControlableFX), true).Select(o => (IControlableFX)o));
			}
			if (!_cachedAnimators.Any())
			{
				_cachedAnimators.AddRange(GetComponentsInChildren<Animator>(true));
			}
		}

		private void Update()
		{
			if (_isPlaying)
			{
				if (_cachedAnimations.All(ca => ca == null || !ca.isPlaying))
				{
					if (_cachedParticleSystems.All(ps => ps == null || !ps.isPlaying))
					{
						if (_cachedFXs.All(f => f == null || !f.IsPlaying))
						{
							// Animators count as done when disabled or when layer 0 reaches
							// normalized time 1; null animations, particle systems and FXs count
							// as done.
							if (_cachedAnimators.All(a => !a.enabled || a.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f))
							{
								// Cleared before pushing, and _poolManager is nulled afterwards,
								// so the finish step runs once per play.
								_isPlaying = false;
								if(_poolManager != null && _poolManager.IsObjectRegistered(gameObject))
								{
									_poolManager.Push(gameObject, true, false);
									_poolManager = null;
								}
								FinishedPlaying.Dispatch(this);
							}
						}
					}
				}
			}
		}

		private void Start()
		{
			if(_autostart)
			{
				// Autostart plays with no pool manager, so the object is never pushed back to a
				// pool automatically.
				Play();
			}
		}

		/// <summary>
		/// Lazy sequence of components still running; IControlableFX entries are not included, and
		/// animators are listed by normalized time alone, enabled or not.
		/// </summary>
		public IEnumerable<Component> PlayingObjects
		{
			get
			{
				foreach (var o in _cachedAnimations.Where(ca => ca != null && ca.isPlaying)) {
					yield return o;
				}
				foreach (var o in _cachedParticleSystems.Where(ca => ca != null && ca.isPlaying)) {
					yield return o;
				}
				foreach (var o in _cachedAnimators.Where(ca => ca != null && ca.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)) {
					yield return o;
				}
			}
		}
	}
}
