// Stands in for UnityEngine.SystemInfo, DeviceType, NPOTSupport, QualitySettings, Handheld,
// FullScreenMovieControlMode and GUI. Values describe this machine without a graphics device; a test
// changes them through the stand-in's own static setters (SystemInfo.SetDeviceModel, ...,
// QualitySettings.SetLevels); Engine.Reset puts them back.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum DeviceType
    {
        Desktop = 3
    }

    public enum NPOTSupport
    {
        Full = 2
    }

    public static class SystemInfo
    {
        private static string _deviceModel;
        private static bool _supportsImageEffects;

        static SystemInfo()
        {
            Defaults();
            Engine.Resetting += Defaults;
        }

        private static void Defaults()
        {
            _deviceModel = "PC";
            _supportsImageEffects = true;
        }

        public static string deviceModel => _deviceModel;
        public static string deviceName => Environment.MachineName;
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string operatingSystem => RuntimeInformation.OSDescription;
        /// <summary>
        /// Gives only the architecture name, such as X64; Unity reports the processor's model name.
        /// </summary>
        public static string processorType => RuntimeInformation.ProcessArchitecture.ToString();
        public static int processorCount => Environment.ProcessorCount;
        /// <summary>
        /// Uses the garbage collector's figure for available memory, which can be lower than the
        /// physical memory Unity reports.
        /// </summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static int graphicsDeviceID => 0;
        public static string graphicsDeviceName => "Null Device";
        public static string graphicsDeviceVendor => "Unity Technologies";
        public static int graphicsDeviceVendorID => 0;
        public static string graphicsDeviceVersion => "NULL 1.0 [1.0]";
        public static int graphicsPixelFillrate => -1;
        public static int graphicsShaderLevel => 50;
        public static int maxTextureSize => 16384;
        public static NPOTSupport npotSupport => NPOTSupport.Full;
        public static int supportedRenderTargetCount => 8;
        public static bool supports3DTextures => true;
        public static bool supportsAccelerometer => false;
        public static bool supportsComputeShaders => false;
        public static bool supportsGyroscope => false;
        public static bool supportsImageEffects => _supportsImageEffects;
        public static bool supportsInstancing => false;
        public static bool supportsLocationService => false;
        public static bool supportsRenderTextures => true;
        public static bool supportsShadows => true;
        public static bool supportsStencil => true;
        public static bool supportsVertexPrograms => true;
        public static bool supportsVibration => false;

        /// <summary>Every format.</summary>
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;

        // The stand-in's own setters.
        public static void SetDeviceModel(string model) => _deviceModel = model;

        public static void SetSupportsImageEffects(bool value) => _supportsImageEffects = value;
    }

    /// <summary>Unity's default levels; antiAliasing is kept per level.</summary>
    public static class QualitySettings
    {
        private static string[] _names;
        private static int[] _antiAliasing;
        private static int _level;

        static QualitySettings()
        {
            Defaults();
            Engine.Resetting += Defaults;
        }

        private static void Defaults() =>
            SetLevels(new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" }, new[] { 0, 0, 0, 2, 4, 4 }, 5);

        public static string[] names => (string[])_names.Clone();

        public static int antiAliasing
        {
            get { return _antiAliasing[_level]; }
            set { _antiAliasing[_level] = value; }
        }

        public static int GetQualityLevel() => _level;

        /// <summary>An index outside the levels changes nothing, with an error, as in Unity.</summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            if (index < 0 || index >= _names.Length)
            {
                Debug.LogError("SetQualityLevel: index " + index + " out of range");
                return;
            }
            _level = index;
        }

        /// <summary>The stand-in's own: replaces the project's levels (names with their antiAliasing) and the current one.</summary>
        public static void SetLevels(string[] levelNames, int[] levelAntiAliasing, int current)
        {
            _names = (string[])levelNames.Clone();
            _antiAliasing = (int[])levelAntiAliasing.Clone();
            _level = current;
        }
    }

    public enum FullScreenMovieControlMode
    {
        Hidden = 3
    }

    /// <summary>Plays nothing; the last movie call is kept for the host to read.</summary>
    public static class Handheld
    {
        static Handheld()
        {
            Engine.Resetting += () => LastMoviePath = null;
        }

        public static string LastMoviePath { get; private set; }

        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
        {
            LastMoviePath = path;
            return true;
        }
    }

    /// <summary>Nothing is drawn and no button is ever pressed.</summary>
    public static class GUI
    {
        public static void Box(Rect position, string text)
        {
        }

        public static bool Button(Rect position, string text) => false;
    }
}
