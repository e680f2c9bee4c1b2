// Stands in for UnityEngine.AudioSource and AudioClip: nothing is heard; the source keeps its clip
// and playing state (Play with a clip sets it playing until Stop).
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = clip != null;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }
}
