/*
 * Adds three small images to a character's panel icon, showing what is attached to the character's
 * "LeftHand", "RightHand" and "Head" slots. After the base Init, each slot is looked up by name
 * among the SlotDropDetector children of the panel's movable object. A missing or empty slot hides
 * the image's parent; an attached object with a SlotPrerender shows that component's sprite.
 */
using DRARITEC.Accessory;
using DRARITEC.Manipulation.Controllers;
using DRARITEC.Manipulation.Drop;
using DRARITEC.UILibrary;
using QuabeVia.Manipulation;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.SceneManagement;

namespace DRARITEC.UI
{
    /// <summary>
    /// Character panel icon controller.
    /// </summary>
    public class CharacterPanelIcon : PanelIcon
    {
        #region Fields
        [SerializeField]
        private Image _characterSlotLeftHand;
        [SerializeField]
        private Image _characterSlotRightHand;
        [SerializeField]
        private Image _characterSlotHead;
        #endregion

        #region Public Methods

        /// <summary>
        /// The slot images reflect the attachments present when Init runs; SetIcon can refresh one
        /// image later.
        /// </summary>
        public override void Init(MovableObject movableObject, GameObject helper, float offScreen, ObjectsPanel objectsPanel)
        {
            base.Init(movableObject, helper, offScreen, objectsPanel);

            InitSlot(_characterSlotLeftHand, "LeftHand");
            InitSlot(_characterSlotRightHand, "RightHand");
            InitSlot(_characterSlotHead, "Head");
        }


        private void InitSlot(Image icon, string slotPath)
        {
            // The slot is matched by exact GameObject name, so a renamed slot is treated as
            // missing and its image is hidden.
            SlotDropDetector characterSlot = _movableObjectPanel.GetIOControllerChildrens<SlotDropDetector>().FirstOrDefault
                (s => s.name == slotPath);

            if (characterSlot == null || characterSlot.AttachedMovableObject == null)
            {
                icon.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                SetIcon(icon, characterSlot.AttachedMovableObject);
            }
        }

        public void SetIcon(Image icon, MovableObject mo)
        {
            SlotPrerender sp = mo.GetComponent<SlotPrerender>();

            // The image's parent is shown only when the object has a SlotPrerender; without one,
            // the sprite is left unchanged but hidden.
            icon.transform.parent.gameObject.SetActive(sp != null);

            if (sp != null)
            {
                icon.sprite = sp.Sprite;
            }
        }
        #endregion
    }
}
