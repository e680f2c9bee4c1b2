/*
 * Keeps a socket's switch and the switch on the bulb in its slot flipping together. Clicking the
 * socket with something in the slot plays the bulb animation and flips both. When the slot reports
 * a rejection while the socket switch is on, both flip as well. The bulb's switch is looked up
 * from whatever the slot holds at Start or accepts later.
 */
using DRARITEC.Animation;
using DRARITEC.Manipulation.Drop;
using DRARITEC.Manipulation.Controllers;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DRARITEC.Manipulation.Switch
{
    class BulbSocketSwitchController : StaticObject
    {
        [SerializeField] private SlotDropDetector _slot;

        [SerializeField] private ActiveStateSwitch _switch;

        [SerializeField] private SingleActionAnimationController _bulbSwitcher;

        private ActiveStateSwitch _movableObjectSwitch;

        public override void Awake()
        {
            base.Awake();
            _slot.OnSlotRejectedCallback += OnSlotRejectedHandler;
            _slot.OnSlotAcceptCallback += OnSlotAcceptHandler;
        }

        protected override void Start()
        {
            base.Start();

            if (_slot.AttachedMovableObject != null)
            {
                _movableObjectSwitch = _slot.AttachedMovableObject.gameObject.GetComponent<ActiveStateSwitch>();
            }
        }

        private void OnSlotAcceptHandler(SlotDropDetector slot, MovableObject movableObject)
        {
            _movableObjectSwitch = movableObject.gameObject.GetComponent<ActiveStateSwitch>();
        }

        private void OnSlotRejectedHandler(SlotDropDetector slot, MovableObject movableObject)
        {
            if (!_switch.TapState)
                return;

            // Only reached while the socket switch is on, so this turns the socket switch off and
            // flips the bulb's switch with it.
            _movableObjectSwitch.Switch();

            _switch.Switch();
        }


        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
            TryToChangeState();
        }

        private void TryToChangeState()
        {
            // With an empty slot there is no bulb switch to pair with, so the click does nothing
            // beyond the base handler.
            if (_slot.AttachedMovableObject == null)
            {
                return;
            }

            _bulbSwitcher.Play();

            _switch.Switch();
            _movableObjectSwitch.Switch();
        }
    }
}
