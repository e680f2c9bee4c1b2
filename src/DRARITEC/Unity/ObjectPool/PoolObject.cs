using System;
using UnityEngine;

namespace DRARITEC.Unity.ObjectPool
{
	/// <summary>
	/// Represents an entity in an object pool. Wraps an Instantiate of the object along with additional state.
	/// </summary>
	public sealed class PoolObject
	{
		readonly PoolObjectStack _stack;
		readonly GameObject _instance;
		readonly PoolBehaviour[] _cachedComponents;
		public event Action<PoolObject> Deactivated;
		public GameObject Original
		{
			get
			{
				return _stack.Original;
			}
		}
		public GameObject Instance
		{
			get
			{
				return _instance;
			}
		}
		public bool Active
		{
			get;
			private set;
		}
		/// <summary>
		/// Instantiates a copy of the stack's original at once; components are cached only when the
		/// copy is non-null.
		/// </summary>
		internal PoolObject(PoolObjectStack stack)
		{
			_stack = stack;
			_instance = UnityEngine.Object.Instantiate(Original);
			if (_instance != null)
			{
				_cachedComponents = _instance.GetComponentsInChildren<PoolBehaviour>(true);
			}
			Active = false;
		}
		/// <summary>
		/// Called once per created object, before it is first deactivated or handed out.
		/// </summary>
		internal void Initialize()
		{
			for (int i = 0, count = _cachedComponents.Length; i < count; i++)
			{
				_cachedComponents[i].Initialize(this);
			}
		}
		internal void Activate()
		{
			Active = true;
			for (int i = 0, count = _cachedComponents.Length; i < count; i++)
			{
				_cachedComponents[i].Activate();
			}
		}
		/// <summary>
		/// Components are deactivated before Deactivated listeners run, so listeners see the object
		/// fully switched off.
		/// </summary>
		internal void Deactivate()
		{
			Active = false;
			for (int i = 0, count = _cachedComponents.Length; i < count; i++)
			{
				_cachedComponents[i].Deactivate();
			}
			if (Deactivated != null)
			{
				Deactivated(this);
			}
		}
		/// <summary>
		/// Return to pool.
		/// 
		/// If poolHeap is null and moveToScrapyardLocation is true, then the Pool Object will be moved to Scrapyard location outside of view frustum.
		/// If poolHeap is null and moveToScrapyardLocation is false, then it will be left in its current location.
		/// </summary>
		/// <param name="poolHeap">can be null</param>
		/// <param name="moveToScrapyardLocation"></param>
		public void ReturnToPool(Transform poolHeap, bool moveToScrapyardLocation)
		{
			// Only an active object is pushed, so a second return call cannot put the same object
			// on the stack twice.
			if (Active)
			{
				_stack.Push(this, poolHeap, moveToScrapyardLocation);
			}
		}
	}
}
