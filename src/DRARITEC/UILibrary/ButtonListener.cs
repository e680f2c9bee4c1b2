using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DRARITEC.UILibrary
{
    /// <summary>
    /// Reports taps on a UI shape.
    /// </summary>
    public class ButtonListener : MonoBehaviour, IPointerClickHandler
    {
        public event Action Clicked;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (Clicked != null)
            {
                Clicked();
            }
        }
    }
}
