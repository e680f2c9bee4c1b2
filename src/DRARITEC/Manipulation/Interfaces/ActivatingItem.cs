using UnityEngine;

namespace DRARITEC.Manipulation.Interfaces
{
    /// <summary>
    /// Put on an item (a key, say) that turns activatables on when it goes into their slot and off
    /// when it leaves.
    /// </summary>
    public class ActivatingItem : MonoBehaviour, IActivating
    {
        public void Activate(IActivatable activatable)
        {
            activatable.Activate();
        }

        public void Dectivate(IActivatable activatable)
        {
            activatable.Deactivate();
        }
    }
}
