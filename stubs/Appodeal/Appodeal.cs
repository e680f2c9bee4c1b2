// Stands in for the Appodeal Unity SDK 2.x (AppodealAds.Unity.Api.Appodeal and the video listener
// interfaces of AppodealAds.Unity.Common). No ad network is reached: nothing is loaded (isLoaded false,
// show false) unless a test's own call Appodeal.SetLoaded(true); a shown ad is used up. No listener
// callback is ever made.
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
                ShowCount = 0;
            };
        }

        // The stand-in's own read-back and switch.
        public static int ShowCount { get; private set; }

        public static void SetLoaded(bool loaded) => _loaded = loaded;

        public static void disableLocationPermissionCheck()
        {
        }

        public static void setRewardedVideoCallbacks(IRewardedVideoAdListener listener)
        {
        }

        public static void setNonSkippableVideoCallbacks(INonSkippableVideoAdListener listener)
        {
        }

        public static void initialize(string appKey, int adTypes)
        {
        }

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
