using System;
using UnityEngine;

namespace QuaroLor
{
    /// <summary>
    /// Screen part of a banner: shows its picture and reports taps on it and on its close button
    /// </summary>
    public interface IBannerView
    {
        event Action BannerClicked;
        event Action CloseClicked;

        void Show(Texture2D picture);
        void Hide();
    }
}
