// Stands in for UnityEngine.Application, RuntimePlatform and NetworkReachability; the host sets the platform
// and the reachability through the stand-in's own SetPlatform / SetInternetReachability.
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaLocalAreaNetwork = 2
    }

    public static class Application
    {
        public static RuntimePlatform platform { get; private set; } = RuntimePlatform.LinuxPlayer;

        public static NetworkReachability internetReachability { get; private set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>A fresh folder for this process.</summary>
        public static string temporaryCachePath { get; } =
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "unity-cache-" + System.Environment.ProcessId)).FullName;

        /// <summary>The stand-in's own: the last URL given to OpenURL.</summary>
        public static string LastOpenedUrl { get; private set; }

        public static void OpenURL(string url) => LastOpenedUrl = url;

        public static void SetPlatform(RuntimePlatform value) => platform = value;

        public static void SetInternetReachability(NetworkReachability value) => internetReachability = value;

        internal static void ResetState()
        {
            platform = RuntimePlatform.LinuxPlayer;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            targetFrameRate = -1;
            LastOpenedUrl = null;
        }
    }
}
