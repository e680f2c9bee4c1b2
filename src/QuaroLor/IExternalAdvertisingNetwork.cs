using System;

namespace QuaroLor
{
    /// <summary>
    /// Ad network that QuaroLorMain tries before its own videos and banners
    /// </summary>
    public interface IExternalAdvertisingNetwork
    {
        event Action Shown;
        event Action Closed;

        void Init();
        bool TryToShowAd();
        bool CanShowAnything();
    }
}
