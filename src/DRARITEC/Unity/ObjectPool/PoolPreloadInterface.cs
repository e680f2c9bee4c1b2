/*
 * MonoBehaviour exposing an inspector-edited PreloadData list as its IPreloadDataSource
 * PoolPreloadData sequence.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DRARITEC.Unity.ObjectPool
{
	public class PoolPreloadInterface : MonoBehaviour, IPreloadDataSource
	{
		public List<PoolPreloadData> PreloadData;

		public IEnumerable<PoolPreloadData> PoolPreloadData
		{
			get
			{
				return PreloadData;
			}
		}
	}
}
