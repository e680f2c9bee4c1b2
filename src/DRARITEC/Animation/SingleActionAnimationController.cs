using UnityEngine;

namespace DRARITEC.Animation
{
    /// <summary>
    /// Plays one animator state from its start, e.g. a bulb being switched.
    /// </summary>
    public class SingleActionAnimationController : MonoBehaviour
    {
        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private string _stateName;

        public void Play()
        {
            _animator.Play(_stateName, 0, 0f);
        }
    }
}
