using UnityEngine;

namespace DRARITEC.UI
{
    /// <summary>
    /// Hint over the cloth panel that shows what can be crafted; the panel hides it on a scroll.
    /// </summary>
    public class CraftPanelHint : MonoBehaviour
    {
        [SerializeField]
        private GameObject _craftHolder;

        /// <summary>
        /// The object that holds the hint's pictures.
        /// </summary>
        public GameObject CraftHolder
        {
            get
            {
                return _craftHolder;
            }
        }
    }
}
