namespace DRARITEC.Config
{
    /// <summary>
    /// Which of the two interacting items remain after the interaction.
    /// </summary>
    public enum InteractionKeepStatus
    {
        DestroyBoth,
        KeepBoth
    }
}
