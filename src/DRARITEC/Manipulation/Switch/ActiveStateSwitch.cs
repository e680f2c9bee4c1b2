/*
 * A toggle whose bool state drives the active flag of every target object. Start applies the
 * serialized state. Switch plays a sound, flips the flag, reapplies it and raises OnSwitchCallback
 * with the new value. The State property saves and restores the flag under the key "State".
 */
using System;
using DRARITEC.Audio;
using DRARITEC.State;
using UnityDI.SceneObjectBinding;
using UnityEngine;

namespace DRARITEC.Manipulation.Switch
{
    class ActiveStateSwitch :
        SceneObject,
        ISwitch, IStateSerializable
    {
        [SerializeField]
        private GameObject[] _targets;

        [SerializeField]
        protected bool _state;

        public event Action<bool> OnSwitchCallback;

        [SerializeField]
        private UniqueId _uniqueId;

        [SerializeField]
        private bool _saveState = true;

        [SerializeField]
        private Sound _sound = Sound.None;

        /// <summary>
        /// Current on/off flag, which BulbSocketSwitchController reads before it flips a pair of
        /// switches.
        /// </summary>
        public bool TapState => _state;

        void Start()
        {
            if (_targets == null || _targets.Length == 0)
            {
                Debug.LogWarning("Targets not set. Game object: " + gameObject.name, gameObject);
            }

            SetTargetsActive();
        }

        public virtual void Switch()
        {
            _sound.Play(transform);
            _state = !_state;
            Debug.Log("Switch " + (_state ? "on " : "off ") + gameObject.name);
            SetTargetsActive();
            // Listeners get the new state after the targets have been updated.
            OnSwitchCallback?.Invoke(_state);
        }

        private void SetTargetsActive()
        {
            foreach (var target in _targets)
            {
                target.SetActive(_state);
            }
        }

        public UniqueId UniqueId
        {
            get => _uniqueId;
            set => _uniqueId = value;
        }

        public ObjectState State
        {
            get
            {
                if (!_saveState)
                {
                    return null;
                }

                var result = new ObjectState();
                result.Add("State", _state);
                return result;
            }
            set
            {
                // A missing key leaves the current value. The setter only changes the field;
                // targets follow at the next Start or Switch.
                if (value.ContainsKey("State"))
                {
                    _state = (bool) value["State"];
                }
            }
        }
    }
}
