using System.Collections.Generic;

namespace DRARITEC.State
{
    /// <summary>
    /// What restores one movable object: its id, the slot holding it and the ids and
    /// states of its serializable parts in IterateStateSerializable order.
    /// </summary>
    public class MovableObjectState
    {
        public string Name;
        public string Guid;
        public bool Extra;
        public string SlotGuid;
        public List<PartState> Parts = new List<PartState>();
    }

    public class PartState
    {
        public string Guid;
        public ObjectState State;
    }
}
