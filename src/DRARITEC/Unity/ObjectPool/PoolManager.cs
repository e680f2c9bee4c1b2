using System.Collections.Generic;
using UnityEngine;

namespace DRARITEC.Unity.ObjectPool
{
	/// <summary>
	/// Keeps a stack of copies for each original, filled at Awake from the IPreloadDataSource on
	/// this object; hands copies out and takes them back.
	/// </summary>
	public class PoolManager : MonoBehaviour, IPoolManager
	{
		/// <summary>
		/// Parent of the copies waiting in the pool; without one they stay at the scene root.
		/// </summary>
		[SerializeField]
		private Transform _poolHeap;

		private readonly Dictionary<GameObject, PoolObjectStack> _stacks = new Dictionary<GameObject, PoolObjectStack>();
		private readonly Dictionary<GameObject, PoolObject> _objects = new Dictionary<GameObject, PoolObject>();

		private void Awake()
		{
			var source = GetComponent<IPreloadDataSource>();
			if (source == null)
			{
				return;
			}
			foreach (var data in source.PoolPreloadData)
			{
				GetStack(data.Original, data.Capacity, data.ObjectCount).FillStack(data.ObjectCount, _poolHeap, false, _poolHeap == null);
			}
		}

		private PoolObjectStack GetStack(GameObject original, int capacity, int size)
		{
			PoolObjectStack stack;
			if (!_stacks.TryGetValue(original, out stack))
			{
				stack = new PoolObjectStack(original, capacity, size);
				// Subscribed before the stack creates anything: it raises the event unchecked.
				stack.PoolObjectCreated += (s, poolObject) => _objects.Add(poolObject.Instance, poolObject);
				_stacks.Add(original, stack);
			}
			return stack;
		}

		/// <summary>
		/// A copy of original, from its stack or made when the stack is empty, activated.
		/// </summary>
		public GameObject Pop(GameObject original)
		{
			var poolObject = GetStack(original, 0, 0).Pop(_poolHeap);
			poolObject.Activate();
			return poolObject.Instance;
		}

		public bool IsObjectRegistered(GameObject gameObject)
		{
			return gameObject != null && _objects.ContainsKey(gameObject);
		}

		/// <summary>
		/// Returns a copy to its stack: under the pool heap, or (without it) parked at the scrapyard
		/// location or left where it is.
		/// </summary>
		public void Push(GameObject gameObject, bool moveToScrapyardLocation, bool toPoolHeap)
		{
			_objects[gameObject].ReturnToPool(toPoolHeap ? _poolHeap : null, moveToScrapyardLocation);
		}
	}
}
