using System;
using DRARITEC.Accessory;
using DRARITEC.Manipulation.Controllers;
using UnityEngine;
using UnityEngine.UI;

namespace DRARITEC.UI
{
    /// <summary>
    /// Icon of an object kept in a <see cref="PanelScroll"/>.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class PanelIcon : MonoBehaviour
    {
        [SerializeField]
        private Image _image;

        /// <summary>
        /// The object and its controllers.
        /// </summary>
        protected ObjectsPanel _movableObjectPanel;

        private PanelScroll _panel;

        /// <summary>
        /// Meant for the icon's swipe; ClothPanel listens to it.
        /// </summary>
        public event Action OnScrollIcon;

        public MovableObject MovableObject { get; private set; }

        public Sprite Sprite
        {
            get
            {
                return _image.sprite;
            }
        }

        /// <summary>
        /// Shows the object: a character's panel sprite, otherwise the object's prerendered
        /// picture.
        /// </summary>
        public virtual void Init(MovableObject movableObject, GameObject helper, float offScreen, ObjectsPanel objectsPanel)
        {
            MovableObject = movableObject;
            _movableObjectPanel = objectsPanel;
            _panel = GetComponentInParent<PanelScroll>();
            name = movableObject.name;

            var character = movableObject as CharacterMovableObject;
            var prerender = movableObject.GetComponent<SlotPrerender>();
            _image.sprite = character != null ? character.SpriteForPanel : prerender != null ? prerender.Sprite : null;
        }

        /// <summary>
        /// Shows the icon and scrolls its panel to it.
        /// </summary>
        public void Activate()
        {
            gameObject.SetActive(true);
            _panel.StartCoroutine(_panel.ScrollTo(this));
        }
    }
}
