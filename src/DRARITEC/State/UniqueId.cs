using System;

namespace DRARITEC.State
{
    /// <summary>
    /// The name and GUID that a saved state is matched by; Extra marks a copy made in play.
    /// </summary>
    [Serializable]
    public class UniqueId
    {
        public string Name;
        public string Guid;
        public bool Extra;

        public override string ToString()
        {
            return Name + " " + Guid + (Extra ? " extra" : string.Empty);
        }
    }
}
