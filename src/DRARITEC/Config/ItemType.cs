using System;

namespace DRARITEC.Config
{
    /// <summary>
    /// What an item is; an item may be several of these at once.
    /// </summary>
    [Flags]
    public enum ItemType
    {
        None = 0,
        Character = 1,
        Cloth = 2,
        Prop = 4,
        Food = 8,
        Instrument = 16
    }
}
