using System.Collections.Generic;

namespace DRARITEC.State
{
    /// <summary>
    /// Saved values of one serializable part, by key.
    /// </summary>
    public class ObjectState : Dictionary<string, object>
    {
    }
}
