// Stand-in for UnityEngine.Screen (screen size, dpi, safe area), plus the host's own SetSafeArea(Rect).
namespace UnityEngine
{
    public static class Screen
    {
        private static Rect? _safeArea;

        static Screen()
        {
            Engine.Resetting += () =>
            {
                width = 1024;
                height = 768;
                _safeArea = null;
            };
        }

        public static int width { get; private set; } = 1024;
        public static int height { get; private set; } = 768;
        public static float dpi => 96f;

        /// <summary>The whole screen unless the host set one with SetSafeArea.</summary>
        public static Rect safeArea => _safeArea ?? new Rect(0, 0, width, height);

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }

        /// <summary>The stand-in's own: the host sets the device's safe area (e.g. a notch).</summary>
        public static void SetSafeArea(Rect area)
        {
            _safeArea = area;
        }
    }
}
