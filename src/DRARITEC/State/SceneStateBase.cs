using System.Collections.Generic;

namespace DRARITEC.State
{
    /// <summary>
    /// A saved state with its format and the saved movable objects.
    /// </summary>
    public class SceneStateBase
    {
        public SceneStateBase(int format)
        {
            Format = format;
            GroupStates = new List<MovableObjectState>();
        }

        public int Format { get; private set; }

        public List<MovableObjectState> GroupStates { get; private set; }
    }
}
