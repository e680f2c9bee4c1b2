namespace DRARITEC.Bears3
{
    /// <summary>
    /// The game's scenes by their Unity names. LOC_Panel stands for the panel in the panel state.
    /// </summary>
    public enum Scenes
    {
        LOC_Room,
        LOC_Garden,
        LOC_ARKIT,
        LOC_Panel
    }
}
