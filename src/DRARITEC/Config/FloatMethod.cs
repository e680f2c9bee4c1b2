namespace DRARITEC.Config
{
    /// <summary>
    /// How an item behaves when it is put into water.
    /// </summary>
    public enum FloatMethod
    {
        Sink,
        Float,
        FloatInWaterWithoutEffect
    }
}
