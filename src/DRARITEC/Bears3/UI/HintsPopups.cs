using UnityEngine;

namespace DRARITEC.Bears3.UI
{
    /// <summary>
    /// The UI holder of the hint popups.
    /// </summary>
    public class HintsPopups : MonoBehaviour
    {
        /// <summary>
        /// Puts a hint that has just been shown in front of the other popups.
        /// </summary>
        public void ShowPupop(DRARITEC.Hint.Hint hint)
        {
            hint.transform.SetAsLastSibling();
        }
    }
}
