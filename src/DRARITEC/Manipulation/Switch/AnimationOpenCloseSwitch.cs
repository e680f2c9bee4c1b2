/*
 * An open/close switch that drives an Animator through its "IsOpened" bool and an optional
 * AnimationRotation, with a separate sound for each way. Open and Close raise OnSwitch with the
 * new closed flag. Switch toggles between them and then raises SwitchCallback. FastOpen and
 * FastClose jump the Animator straight to its "Opened" or "Closed" state with no sound or events,
 * and the IActivatable methods map onto these calls.
 */
using System;
using UnityDI.SceneObjectBinding;
using DRARITEC.Manipulation.Interfaces;
using DRARITEC.Audio;
using UnityEngine;

namespace DRARITEC.Manipulation.Switch
{
    class AnimationOpenCloseSwitch : SceneObject, ISwitch, IActivatable
    {
        public event Action<bool> OnSwitch;
        [SerializeField]
        protected Animator _animator;

        [SerializeField]
        private AnimationRotation _animation;

        /// <summary>
        /// Setting this only changes the flag; no animation or sound runs.
        /// </summary>
        public bool Closed
        {
            get { return _closed; }
            set { _closed = value; }
        }

        [SerializeField]
        private bool _closed = true;

        [SerializeField]
        private Sound _openSound = Sound.None;

        [SerializeField]
        private Sound _closeSound = Sound.None;

        public event Action<bool> SwitchCallback;
        /// <summary>
        /// Both events fire here: OnSwitch from Open or Close, then SwitchCallback, each carrying
        /// the flag after the toggle.
        /// </summary>
        public virtual void Switch()
        {
            if (_closed)
            {
                Open();
            }
            else
            {
                Close();
            }

            SwitchCallback?.Invoke(Closed);
        }

        public virtual void Close()
        {
            _closeSound.Play(transform);

            if (_animator != null)
            {
                _animator.SetBool("IsOpened", false);
            }

            _closed = true;
            // Here OnSwitch fires before the rotation starts; in Open it fires after.
            OnSwitch?.Invoke(_closed);

            if(_animation != null)
                _animation.Play(false);
            _closed = true;
        }

        public virtual void Open()
        {
            _openSound.Play(transform);

            if (_animator != null)
            {
                _animator.SetBool("IsOpened", true);
            }

            if (_animation != null)
                _animation.Play(true);
            _closed = false;
            OnSwitch?.Invoke(_closed);
        }

        public virtual void FastOpen()
        {
            if (_animator != null)
            {
                _animator.SetBool("IsOpened", true);
                // Play jumps to the state at once, so the opened pose shows without the
                // transition.
                _animator.Play("Opened");
            }

            _closed = false;
        }

        public virtual void FastClose()
        {
            if (_animator != null)
            {
                _animator.SetBool("IsOpened", false);
                _animator.Play("Closed");
                _closed = true;
            }
        }


        public bool IsActive()
        {
            return _closed;
        }

        public void Activate(bool active)
        {
            if (active)
            {
                Deactivate();
            }
            else
            {
                Activate();
            }
        }

        public void Deactivate()
        {
            Close();
        }

        public void Activate()
        {
            Open();
        }
    }
}
