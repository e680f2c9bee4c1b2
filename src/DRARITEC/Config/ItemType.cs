using System;

namespace DRARITEC.Config
{
    /// <summary>
    /// What an item is; an item may be several of these at once.
    /// </summary>
    [Flags]
    public enum ItemType
    {
        Character = 1,
        Cloth = 2,
        Prop = 4,
        Instrument = 16
    }
}
