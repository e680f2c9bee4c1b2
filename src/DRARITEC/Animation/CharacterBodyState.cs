namespace DRARITEC.Animation
{
    /// <summary>
    /// Body poses of a character; the number is the animator's "BodyState" value.
    /// </summary>
    public enum CharacterBodyState
    {
        Sit,
        Wave
    }
}
