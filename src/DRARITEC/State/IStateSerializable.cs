namespace DRARITEC.State
{
    /// <summary>
    /// A part of the scene whose id and state are saved.
    /// </summary>
    public interface IStateSerializable
    {
        UniqueId UniqueId { get; set; }

        /// <summary>
        /// Null opts out of saving.
        /// </summary>
        ObjectState State { get; set; }
    }
}
