using System.Collections.Generic;

namespace DRARITEC.State
{
    /// <summary>
    /// One scene's saved layout: its movable objects, its static objects' states by GUID and the
    /// scroll position.
    /// </summary>
    public class SceneState : SceneStateBase
    {
        public SceneState(int format) : base(format)
        {
            ObjectStates = new Dictionary<string, ObjectState>();
        }

        public Dictionary<string, ObjectState> ObjectStates { get; private set; }

        public SerializedVector3 ScrollPosition { get; set; }
    }
}
