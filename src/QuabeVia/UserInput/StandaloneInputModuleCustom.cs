using UnityEngine.EventSystems;

namespace QuabeVia.UserInput
{
    public class StandaloneInputModuleCustom : StandaloneInputModule
    {
        /// <summary>
        /// The pointer data the module keeps for a finger; it follows that finger's movement.
        /// </summary>
        public PointerEventData GetLastPointerEventDataPublic(int pointerId)
        {
            return GetLastPointerEventData(pointerId);
        }
    }
}
