using UnityEngine;

namespace QuabeVia.Manipulation
{
    /// <summary>
    /// A part of an object that the player works with and that can be switched on and off.
    /// </summary>
    public class InteractiveObject : MonoBehaviour
    {
        public virtual void SetEnabled(bool enabled)
        {
            this.enabled = enabled;
        }
    }
}
