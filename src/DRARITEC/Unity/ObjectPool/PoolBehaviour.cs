using UnityEngine;

namespace DRARITEC.Unity.ObjectPool
{
	/// <summary>
	/// A part of a pooled copy that is told when the copy is created, handed out and taken back.
	/// </summary>
	public class PoolBehaviour : MonoBehaviour
	{
		public virtual void Initialize(PoolObject poolObject)
		{
		}

		public virtual void Activate()
		{
			gameObject.SetActive(true);
		}

		public virtual void Deactivate()
		{
			gameObject.SetActive(false);
		}
	}
}
