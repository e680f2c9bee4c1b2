// Stands in for the Appodeal Unity SDK 2.x (AppodealAds.Unity.Api.Appodeal and the video listener
// interfaces of AppodealAds.Unity.Common). No ad network is reached: nothing is loaded (isLoaded false,
// show false) unless a test's own call Appodeal.SetLoaded(true); a shown ad is used up. The SDK's
// callbacks are the test's to make, on the listeners kept in RewardedVideoListener / NonSkippableVideoListener.
using UnityEngine;

namespace AppodealAds.Unity.Common
{
    public interface IRewardedVideoAdListener
    {
        void onRewardedVideoLoaded();
        void onRewardedVideoFailedToLoad();
        void onRewardedVideoShown();
        void onRewardedVideoFinished(int amount, string name);
        void onRewardedVideoClosed(bool finished);
    }

    public interface INonSkippableVideoAdListener
    {
        void onNonSkippableVideoLoaded();
        void onNonSkippableVideoFailedToLoad();
        void onNonSkippableVideoShown();
        void onNonSkippableVideoFinished();
        void onNonSkippableVideoClosed(bool finished);
    }
}

namespace AppodealAds.Unity.Api
{
    using AppodealAds.Unity.Common;

    public static class Appodeal
    {
        private static bool _loaded;

        static Appodeal()
        {
            Engine.Resetting += () =>
            {
                _loaded = false;
                AppKey = null;
                RewardedVideoListener = null;
                NonSkippableVideoListener = null;
                ShowCount = 0;
            };
        }

        // The stand-in's own read-back and switch.
        public static string AppKey { get; private set; }
        public static IRewardedVideoAdListener RewardedVideoListener { get; private set; }
        public static INonSkippableVideoAdListener NonSkippableVideoListener { get; private set; }
        public static int ShowCount { get; private set; }

        public static void SetLoaded(bool loaded) => _loaded = loaded;

        public static void disableLocationPermissionCheck()
        {
        }

        public static void setRewardedVideoCallbacks(IRewardedVideoAdListener listener) => RewardedVideoListener = listener;

        public static void setNonSkippableVideoCallbacks(INonSkippableVideoAdListener listener) => NonSkippableVideoListener = listener;

        public static void initialize(string appKey, int adTypes) => AppKey = appKey;

        public static bool isLoaded(int adTypes) => _loaded;

        public static bool show(int adTypes)
        {
            if (!_loaded)
            {
                return false;
            }
            _loaded = false;
            ShowCount++;
            return true;
        }
    }
}
