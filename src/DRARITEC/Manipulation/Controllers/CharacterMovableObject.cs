using UnityEngine;

namespace DRARITEC.Manipulation.Controllers
{
    /// <summary>
    /// A character: shown in the character panel with its sprite, and flagged by the panel and the
    /// hints.
    /// </summary>
    public class CharacterMovableObject : MovableObject
    {
        [SerializeField]
        private Sprite _spriteForPanel;

        [SerializeField]
        private bool _isDisable;

        [SerializeField]
        private bool _isHidePanel;

        [SerializeField]
        private bool _isAddPanel;

        public Sprite SpriteForPanel
        {
            get { return _spriteForPanel; }
        }

        /// <summary>
        /// The character's own colliders, without those of objects it holds.
        /// </summary>
        public ObjectCollision Collision
        {
            get { return new ObjectCollision(this); }
        }

        public bool IsDisable
        {
            get { return _isDisable; }
            set { _isDisable = value; }
        }

        public bool IsHidePanel
        {
            get { return _isHidePanel; }
            set { _isHidePanel = value; }
        }

        /// <summary>
        /// Always put on the panel, even while in its own scene.
        /// </summary>
        public bool IsAddPanel
        {
            get { return _isAddPanel; }
        }
    }
}
