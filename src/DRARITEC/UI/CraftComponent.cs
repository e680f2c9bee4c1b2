using UnityEngine;

namespace DRARITEC.UI
{
    /// <summary>
    /// Craft button for <see cref="ClothPanel"/>.
    /// </summary>
    public class CraftComponent : MonoBehaviour
    {
        /// <summary>
        /// Icon that CraftPanelHint shows for this craft item; it is set in the inspector and is
        /// read-only in code.
        /// </summary>
        [SerializeField]
        private Sprite _craftHintIcon;

        /// <summary>
        /// Sprite craft hint icon <see cref="CraftPanelHint"/>.
        /// </summary>
        public Sprite CraftHintIcon
        {
            get
            {
                return _craftHintIcon;
            }
        }
    }
}
