/*
 * Scrolls the renderer's main texture offset each frame at OffsetSpeed units per second.
 */
using UnityEngine;

public class BaseTextureAnimator : MonoBehaviour
{
	public Vector2 OffsetSpeed;
	

	void Update()
	{
		gameObject.GetComponent<Renderer>().material.mainTextureOffset += OffsetSpeed * Time.deltaTime;
	}
}
