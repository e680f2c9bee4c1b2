using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuaroLor
{
    /// <summary>
    /// The banner prefab's view, on its root: the picture, and the banner's and the close button's
    /// click handlers (set as the buttons' On Click targets)
    /// </summary>
    public class BannerView : MonoBehaviour, IBannerView
    {
        public event Action BannerClicked;
        public event Action CloseClicked;

        [SerializeField]
        private RawImage _picture;

        public void Show(Texture2D picture)
        {
            _picture.texture = picture;
        }

        public void Hide()
        {
            Destroy(gameObject);
        }

        public void OnBannerClick()
        {
            Notify(BannerClicked);
        }

        public void OnCloseClick()
        {
            Notify(CloseClicked);
        }

        private void Notify(Action evt)
        {
            if (evt != null)
            {
                evt();
            }
        }
    }
}
