/*
 * Serializable record pairing a source GameObject with its preload Capacity and ObjectCount.
 */
using System;
using UnityEngine;

namespace DRARITEC.Unity.ObjectPool
{
	[Serializable]
	public class PoolPreloadData
	{
		public GameObject Original;
		public int Capacity;
		public int ObjectCount;

		public PoolPreloadData(GameObject obj)
		{
			Original = obj;
		}
	}
}
