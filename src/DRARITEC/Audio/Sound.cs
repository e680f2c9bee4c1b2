namespace DRARITEC.Audio
{
    /// <summary>
    /// The game's sounds; each but None has a clip "Sounds/&lt;name&gt;" in Resources.
    /// </summary>
    public enum Sound
    {
        None,
        Interaction,
        CraftCloth,
        Switch,
        Engine
    }
}
