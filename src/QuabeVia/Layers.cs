namespace QuabeVia
{
    /// <summary>
    /// The project's physics layers (Water and UI are Unity's built-in ones).
    /// </summary>
    public class Layers
    {
        public static readonly Layers Water = new Layers(4);
        public static readonly Layers UI = new Layers(5);
        public static readonly Layers SpaceChecker = new Layers(8);
        public static readonly Layers Tap = new Layers(9);

        private Layers(int layerIndex)
        {
            LayerIndex = layerIndex;
        }

        public int LayerIndex { get; }
    }
}
