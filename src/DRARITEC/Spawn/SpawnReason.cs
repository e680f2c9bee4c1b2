namespace DRARITEC.Spawn
{
    /// <summary>
    /// Why an object was spawned. Start is the restore of a scene when it loads.
    /// </summary>
    public enum SpawnReason
    {
        Start,
        Generator
    }
}
