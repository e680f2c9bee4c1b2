/*
 * Sets this renderer's material render queue once at start to the chosen queue value plus
 * IndexShift, when a renderer exists.
 */
using UnityEngine;


namespace WELDAZO.FX
{
	public class RenderOrder : MonoBehaviour
	{
		public RenderQueue RenderQueue = RenderQueue.Geometry;

		public int IndexShift;


		public void Start()
		{
			UpdateRenderQueue();
		}

		private void UpdateRenderQueue()
		{
			if (GetComponent<Renderer>() != null && GetComponent<Renderer>().material != null)
				GetComponent<Renderer>().material.renderQueue = (int)RenderQueue + IndexShift;
		}

	}
}
