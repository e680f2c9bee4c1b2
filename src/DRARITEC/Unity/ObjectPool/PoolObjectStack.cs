using System;
using System.Collections.Generic;
using UnityEngine;

namespace DRARITEC.Unity.ObjectPool
{
	/// <summary>
	/// Represents a Prefab -> Stack relationship in a Pool Dictionary
	/// </summary>
	public sealed class PoolObjectStack
	{
		/// <summary>
		/// Local position used to park returned objects when there is no heap parent.
		/// </summary>
		static readonly Vector3 ScrapyardLocation = new Vector3(-1024f, -1024f, 0f);
		readonly Stack<PoolObject> _poolObjectStack;
		public event Action<PoolObjectStack, PoolObject> PoolObjectCreated;
		public int ObjectCount
		{
			get
			{
				return _poolObjectStack.Count;
			}
		}
		public int StackCapacity;
		/// <summary>
		/// The original GameObject that all pooled objects are copied from
		/// </summary>
		public GameObject Original
		{
			get;
			private set;
		}

		public PoolObjectStack(GameObject original, int capacity, int size)
		{
			Original = original;
			// Initial stack size is the larger of capacity and size, made non-negative; for
			// example capacity -5, size 3 gives 3.
			_poolObjectStack = new Stack<PoolObject>(Mathf.Abs(Mathf.Max(capacity, size)));
		}

		/// <summary>
		/// Each new object is deactivated before it is pushed, so every stacked object starts
		/// inactive.
		/// </summary>
		public void FillStack(int instanceCount, Transform poolHeap, bool addDontDestroyOnLoad = false, bool moveToScrapyardLocation = false)
		{
			for (var n = 0; n < instanceCount; ++n)
			{
				var poolObject = CreatePoolOject(poolHeap, addDontDestroyOnLoad, moveToScrapyardLocation);
				poolObject.Deactivate();
				_poolObjectStack.Push(poolObject);
			}
		}

		/// <summary>
		/// An empty stack never fails; it creates a new object under poolHeap with default options.
		/// The popped object is not activated here.
		/// </summary>
		public PoolObject Pop(Transform poolHeap)
		{
			return _poolObjectStack.Count > 0 ? _poolObjectStack.Pop() : CreatePoolOject(poolHeap);
		}
		/// <summary>
		/// Returns the PoolObject to the stack.
		/// 
		/// If poolHeap is null and moveToScrapyardLocation is true, then the Pool Object will be moved to Scrapyard location outside of view frustum.
		/// If poolHeap is null and moveToScrapyardLocation is false, then it will be left in its current location.
		/// </summary>
		/// <param name="poolObject"></param>
		/// <param name="poolHeap">can be null</param>
		/// <param name="moveToScrapyardLocation"></param>
		public void Push(PoolObject poolObject, Transform poolHeap, bool moveToScrapyardLocation)
		{
			// Deactivation runs first so listeners react before the transform is moved.
			poolObject.Deactivate();

			var xform = poolObject.Instance.transform;

			if (poolHeap == null && moveToScrapyardLocation == true)
			{
				xform.localPosition = ScrapyardLocation;
			}
			else if (poolHeap != null)
			{
				xform.parent = poolHeap;
				xform.localPosition = Vector3.zero;
			}
			_poolObjectStack.Push(poolObject);
		}

		/// <summary>
		/// Creation happens outside the stack; StackCapacity counts every object ever created, not
		/// the current stack size.
		/// </summary>
		PoolObject CreatePoolOject(Transform poolHeap, bool addDontDestroyOnLoad = false, bool moveToScrapyardLocation = false)
		{
			var poolObject = new PoolObject(this);

			var xform = poolObject.Instance.transform;

			if (poolHeap == null)
			{
				if (addDontDestroyOnLoad)
				{
					// DontDestroyOnLoad is applied only to unparented objects.
					GameObject.DontDestroyOnLoad(poolObject.Instance);
				}
				if (moveToScrapyardLocation)
				{
					xform.localPosition = ScrapyardLocation;
				}
			}
			else
			{
				xform.parent = poolHeap;
				xform.localPosition = Vector3.zero;
			}

			poolObject.Initialize();
			StackCapacity++;

			// PoolObjectCreated is raised without a null check, so a listener must be attached
			// before any object is created.
			PoolObjectCreated(this, poolObject);

			return poolObject;
		}
	}
}
