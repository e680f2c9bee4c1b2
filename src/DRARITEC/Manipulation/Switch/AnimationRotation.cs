using DG.Tweening;
using UnityEngine;

namespace DRARITEC.Manipulation.Switch
{
    /// <summary>
    /// Turns the object (a lid, a door) to its open or closed local angles over a short time.
    /// </summary>
    public class AnimationRotation : MonoBehaviour
    {
        [SerializeField]
        private Vector3 _openAngles;

        [SerializeField]
        private Vector3 _closedAngles;

        [SerializeField]
        private float _duration = 0.5f;

        public void Play(bool open)
        {
            transform.DOLocalRotate(open ? _openAngles : _closedAngles, _duration);
        }
    }
}
