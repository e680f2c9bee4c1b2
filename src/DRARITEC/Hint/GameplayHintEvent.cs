using DRARITEC.Manipulation.Controllers;
using DRARITEC.Manipulation.Drop;

namespace DRARITEC.Hint
{
    /// <summary>
    /// One row of the gameplay hint table: the hint shown when the object is placed into the slot.
    /// </summary>
    public class GameplayHintEvent
    {
        public string HintId;
        public MovableObject MovableObject;
        public SlotDropDetector Slot;
    }
}
