/*
 * External advertising network that draws a simple IMGUI box with a Close button. TryToShowAd
 * always reports success and raises Shown. Pressing Close hides the box and raises Closed, which
 * QuaroLorMain passes on as BannerClosed.
 */
using System;
using UnityEngine;

namespace QuaroLor
{
    public class ExternalAdNetwokStub : MonoBehaviour, IExternalAdvertisingNetwork
    {
        public event Action Shown;
        public event Action Closed;

        private bool _bannerVisible;

        public void Awake()
        {
            // Removes only this component, not its GameObject.
            Destroy(this);
        }

        public void Init()
        {
            Debug.Log("[Banner] External adnetwork stub inited");
        }


        public bool TryToShowAd()
        {
            _bannerVisible = true;
            Notify(Shown);
            return true;
        }


        public bool CanShowAnything()
        {
            return true;
        }

        /// <summary>
        /// OnGUI runs on every GUI event. The box and button are drawn only while _bannerVisible is
        /// set, and a press hides them before raising Closed.
        /// </summary>
        public void OnGUI()
        {
            if (!_bannerVisible)
            {
                return;
            }
            GUI.Box(new Rect(10, 10, 100, 90), "Fake banner");
            if (GUI.Button(new Rect(20, 40, 80, 20), "Close"))
            {
                _bannerVisible = false;
                Notify(Closed);
            }
        }

        private void Notify(Action evnt)
        {
            if (evnt != null)
            {
                evnt();
            }
        }
    }
}
