using UnityEngine;
using UnityEngine.EventSystems;

namespace DRARITEC.Manipulation.Switch
{
    /// <summary>
    /// Uses the object's switch when the object is tapped.
    /// </summary>
    public class SwitchOnTap : MonoBehaviour, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            GetComponent<ISwitch>().Switch();
        }
    }
}
