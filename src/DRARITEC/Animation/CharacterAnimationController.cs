using UnityEngine;

namespace DRARITEC.Animation
{
    /// <summary>
    /// Drives a character's animator: the body state goes to its "BodyState" integer parameter.
    /// </summary>
    public class CharacterAnimationController : MonoBehaviour
    {
        public const string BodyStateParameter = "BodyState";

        [SerializeField] private Animator _animator;

        public void SetBodyState(CharacterBodyState state)
        {
            _animator.SetInteger(BodyStateParameter, (int) state);
        }
    }
}
