/*
 * Shows one banner, described by a BannerInfo, inside a prefab instance and manages it until it
 * closes. Show may start a full-screen video first, hooks the view's click and close callbacks,
 * and loads the cached picture in a coroutine run on the QuaroLorMain singleton. A tap checks
 * connectivity and reports a click. It then either waits for the parental control's AgeConfirmed
 * or opens the link at once. Opening the link reports a redirect, raises PageOpened and closes the
 * banner. Close unhooks every handler and raises Closed, and statistics go out as PUT requests
 * that wait for connectivity.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace QuaroLor
{
    internal class Banner
    {
        /// <summary>
        /// Fired when user tap on banner, but no internet
        /// </summary>
        public event Action InternetNotReachable;
        /// <summary>
        /// Fired when banner closed
        /// </summary>
        public event Action Closed;
        /// <summary>
        /// Fired when we open dest page
        /// </summary>
        public event Action PageOpened;

        public string Id
        {
            get { return _bannerInfo.Id.ToString(); }
        }


        /// <summary>
        /// Fixed for the life of the banner; it supplies the id for statistics, the cache filenames
        /// and the link to open.
        /// </summary>
        private readonly BannerInfo _bannerInfo;
        /// <summary>
        /// Set by Show only after the view is found, and cleared by Close. Null means not shown or
        /// already closed, which makes a second Close a no-op, so Closed fires once per show.
        /// </summary>
        private GameObject _bannerInstance;
        /// <summary>
        /// May stay null; when set, a tap waits for its AgeConfirmed event instead of opening the
        /// link directly.
        /// </summary>
        private IParentalControl _parentalControl;

        public Banner(BannerInfo bannerInfo)
        {
            _bannerInfo = bannerInfo;
        }

        /// <summary>
        /// Returns true if banner picture has been downloaded
        /// </summary>
        /// <returns></returns>
        public bool IsPictureInCache()
        {
            // PictureCache gives null for a file it does not hold; the filename is the last
            // segment of the image URL.
            return PictureCache.GetPathByFilename(_bannerInfo.ImageFilename) != null;
        }

        /// <summary>
        /// Runs once per confirmation because it unsubscribes itself before opening the page; the
        /// second removal in OpenDestPage then has nothing left to remove.
        /// </summary>
        private void OnAgeConfirmed()
        {
            Debug.Log("[Banner] Age confirmed");
            if (_parentalControl != null)
            {
                _parentalControl.AgeConfirmed -= OnAgeConfirmed;
            }
            OpenDestPage();
        }

        /// <summary>
        /// Banner tap handler
        /// </summary>
        public void Tap()
        {
            Debug.Log("[Banner] Tap");

            // Checked before anything else, so an offline tap sends no click statistic and leaves
            // the banner open.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                Debug.Log("[Banner] Internet not reachable");
                DispatchEvent(InternetNotReachable);
                return;
            }

            // The click is reported as soon as the tap passes the connectivity check, whether or
            // not the age gate is passed afterwards.
            SendClickStatistics();

            if (_parentalControl != null)
            {
                Debug.Log("[Banner] Opening parental control");
                // The page opens later from OnAgeConfirmed; until the age is confirmed, the banner
                // stays open.
                _parentalControl.ShowParentalControl();
            }
            else
            {
                OpenDestPage();
            }
        }

        public void Show(IParentalControl parentalControl, GameObject bannerInstance)
        {
            // VideoFilename is null when the info has no video URL; the video starts before the
            // view is looked up.
            if (_bannerInfo.VideoFilename != null)
            {
                // Play video before banner
                PlayVideo();
            }

            _parentalControl = parentalControl;
            if (_parentalControl != null)
            {
                _parentalControl.AgeConfirmed += OnAgeConfirmed;
            }

            var view = bannerInstance.GetComponentInChildren<IBannerView>();
            if (view == null)
            {
                // Throwing here leaves the caller to destroy the instance; the age handler above
                // is taken off again first.
                if (_parentalControl != null)
                {
                    _parentalControl.AgeConfirmed -= OnAgeConfirmed;
                }
                throw new Exception("Can't find BannerView component");
            }

            _bannerInstance = bannerInstance;

            // Close removes these two handlers by looking the view up again under _bannerInstance.
            view.BannerClicked += Tap;
            view.CloseClicked += CloseClicked;

            // The load runs on the singleton because Banner is not a MonoBehaviour. Show returns
            // before the picture appears, so the caller counts the show even if the load later
            // fails.
            QuaroLorMain.Instance.StartCoroutine(LoadPictureAndShow(view));
        }

        public void Close()
        {
            Debug.Log("[Banner] Closing banner");
            if (_bannerInstance == null)
            {
                return;
            }

            var view = _bannerInstance.GetComponentInChildren<IBannerView>();
            if (view != null)
            {
                view.BannerClicked -= Tap;
                view.CloseClicked -= CloseClicked;
            }
            if (_parentalControl != null)
            {
                _parentalControl.AgeConfirmed -= OnAgeConfirmed;
            }
            // Hide runs after the handlers are removed, and Closed is raised after _bannerInstance
            // is cleared, so a Close called from a Closed handler returns early.
            _bannerInstance.GetComponentInChildren<IBannerView>().Hide();
            _bannerInstance = null;

            DispatchEvent(Closed);
        }

        private void PlayVideo()
        {
            // The video is read from the same local cache as the picture, through a file URL;
            // Hidden plays it without on-screen controls.
            var fileUrl = "file://" + PictureCache.GetPathByFilename(_bannerInfo.VideoFilename);

            Debug.Log("[Banner] Showing video from: " + fileUrl);

            Handheld.PlayFullScreenMovie(fileUrl, Color.black, FullScreenMovieControlMode.Hidden);
        }

        private IEnumerator LoadPictureAndShow(IBannerView view)
        {
            var pictureUrl = "file://" + PictureCache.GetPathByFilename(_bannerInfo.ImageFilename);

            Debug.Log("[Banner] Downloading banner picture from: " + pictureUrl);

            // WWW reads the local file like a download so a texture can be taken from it; yielding
            // it resumes the coroutine when the read finishes.
            WWW wwwPic = new WWW(pictureUrl);
            yield return wwwPic;
            if (!string.IsNullOrEmpty(wwwPic.error))
            {
                Debug.LogWarning("[Banner] Can't download picture: " + wwwPic.error);
                wwwPic.Dispose();
                // On failure the view is never shown and no view statistic is sent, while
                // _bannerInstance stays set until Close.
                yield break;
            }

            Debug.Log("[Banner] Picture successfully downloaded");

            // The view statistic is sent only once the picture has loaded, just before it is
            // displayed.
            SendViewStatistics();

            view.Show(wwwPic.texture);
            wwwPic.Dispose();
        }

        /// <summary>
        /// Reached from Tap when there is no parental control and from OnAgeConfirmed. The redirect
        /// is reported after the URL is handed to the platform, and PageOpened fires before Close
        /// raises Closed.
        /// </summary>
        private void OpenDestPage()
        {
            if (_parentalControl != null)
            {
                _parentalControl.AgeConfirmed -= OnAgeConfirmed;
            }
            Debug.Log("[Banner] Opening page " + _bannerInfo.Url);
            Application.OpenURL(_bannerInfo.Url);
            SendRedirectStatistics();

            DispatchEvent(PageOpened);

            Close();
        }

        private void SendClickStatistics()
        {
            QuaroLorMain.Instance.StartCoroutine(SendStats(_bannerInfo.Id, BannerRequestBuilder.UserAction.Click));
        }

        private void SendViewStatistics()
        {
            QuaroLorMain.Instance.StartCoroutine(SendStats(_bannerInfo.Id, BannerRequestBuilder.UserAction.View));
        }
        private void SendRedirectStatistics()
        {
            QuaroLorMain.Instance.StartCoroutine(SendStats(_bannerInfo.Id, BannerRequestBuilder.UserAction.Redirect));
        }
        private void SendViewedStatistics()
        {
            QuaroLorMain.Instance.StartCoroutine(SendStats(_bannerInfo.Id, BannerRequestBuilder.UserAction.Viewed));
        }

        /// <summary>
        /// Static, so it runs without a Banner instance. While offline it polls every 30 seconds
        /// with no limit, so the report waits until connectivity returns. A failed request is only
        /// logged, never retried.
        /// </summary>
        public static IEnumerator SendStats(string id, BannerRequestBuilder.UserAction action)
        {
            while (Application.internetReachability == NetworkReachability.NotReachable)
            {
                Debug.Log("Internet is not reachable");
                yield return new WaitForSeconds(30);
            }

            UnityWebRequest request = new UnityWebRequest(BannerRequestBuilder.PutLogsUrl(id, action));
            request.method = "PUT";
            // Yielding the send operation resumes the coroutine after the response or the error.
            yield return request.Send();
            Debug.Log("[Banner] PUT: " + request.url);
            if (request.error != null)
            {
                Debug.LogError("[Banner] Error sending tracking request: " + request.error);
            }
            else
            {
                Debug.Log("[Banner] Sending tracking request succeeded");
            }
            request.Dispose();
        }

        /// <summary>
        /// Close runs first, so Closed fires before the Viewed statistic is queued; this statistic
        /// is sent only from the close button, not when the page opens.
        /// </summary>
        private void CloseClicked()
        {
            Close();
            SendViewedStatistics();
        }

        /// <summary>
        /// The null check covers events that have no subscribers.
        /// </summary>
        private void DispatchEvent(Action evt)
        {
            if (evt != null)
            {
                evt();
            }
        }
    }
}
