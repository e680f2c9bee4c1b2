/*
 * Passes Play and Stop straight to a serialized Sound, handing it this object's transform each
 * time.
 */
using DRARITEC.Audio;
using UnityEngine;

namespace DRARITEC.Bears3
{
	public class EngineSound : MonoBehaviour
	{
		[SerializeField] private Sound _sound;

		public void Play()
		{
			_sound.Play(transform);
		}

		public void Stop()
		{
			_sound.Stop(transform);
		}
	}
}
