using UnityEngine;

namespace DRARITEC.Accessory
{
    /// <summary>
    /// Prerendered picture of an object held in a character's slot, shown on the character's panel
    /// icon.
    /// </summary>
    public class SlotPrerender : MonoBehaviour
    {
        [SerializeField]
        private Sprite _sprite;

        public Sprite Sprite
        {
            get
            {
                return _sprite;
            }
        }
    }
}
