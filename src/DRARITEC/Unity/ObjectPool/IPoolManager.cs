/*
 * Pool contract for checking whether an object is registered and taking a copy back.
 */
using UnityEngine;

namespace DRARITEC.Unity.ObjectPool
{
	public interface IPoolManager
	{
		bool IsObjectRegistered(GameObject gameObject);
		void Push(GameObject gameObject, bool moveToScrapyardLocation, bool toPoolHeap);
	}
}
