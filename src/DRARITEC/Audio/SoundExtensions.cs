using UnityEngine;

namespace DRARITEC.Audio
{
    public static class SoundExtensions
    {
        /// <summary>
        /// Plays the sound's clip on the object's AudioSource, adding one if it has none.
        /// </summary>
        public static void Play(this Sound sound, Transform at)
        {
            if (sound == Sound.None)
            {
                return;
            }

            var source = at.GetComponent<AudioSource>();
            if (source == null)
            {
                source = at.gameObject.AddComponent<AudioSource>();
            }

            source.clip = Resources.Load<AudioClip>("Sounds/" + sound);
            source.Play();
        }

        /// <summary>
        /// Plays the sound where the listener is: on the main camera.
        /// </summary>
        public static void Play(Sound sound)
        {
            sound.Play(Camera.main.transform);
        }

        /// <summary>
        /// Stops the object's AudioSource if it is playing this sound.
        /// </summary>
        public static void Stop(this Sound sound, Transform at)
        {
            var source = at.GetComponent<AudioSource>();
            if (source != null && source.clip != null && source.clip.name == sound.ToString())
            {
                source.Stop();
            }
        }
    }
}
