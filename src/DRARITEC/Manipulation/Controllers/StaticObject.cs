using UnityDI.SceneObjectBinding;
using UnityEngine.EventSystems;

namespace DRARITEC.Manipulation.Controllers
{
    /// <summary>
    /// A scene object that stays in place and answers taps.
    /// </summary>
    public class StaticObject : SceneObject, IPointerClickHandler
    {
        protected virtual void Start()
        {
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
        }
    }
}
