/*
 * Keeps a single persistent controller that decides which ad to show and relays banner events to
 * the game. Awake claims the static instance and prepares the picture cache, the banner storage,
 * any external ad network in the scene and the purchase handlers. It then downloads frequency
 * settings, whose arrival sets the show intervals and starts the banner info download; resuming
 * the app repeats that download. ShowBannerIfPossible tries an external ad, then a video banner,
 * then a picture banner, each gated by its own timer, a session count limit and available content.
 * CanShowAnything runs the same gates without showing anything, and when the inspector option
 * allows, a purchase recorded in PlayerPrefs turns off external ads.
 */
using DRARITEC.IAP;
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace QuaroLor
{
    /// <summary>
    /// QuaroLor system
    /// </summary>
    public class QuaroLorMain : MonoBehaviour
    {
        /// <summary>
        /// Fired when user can't click because internet not reachable
        /// </summary>
        public event Action InternetNotReachable;
        /// <summary>
        /// Fired when current banner closed
        /// </summary>
        public event Action BannerClosed;
        /// <summary>
        /// Fired when user redirected to client by click
        /// </summary>
        public event Action PageOpened;
        /// <summary>
        /// Event for showing which banner has been shown
        /// Returns banner id
        /// </summary>
        public event Action<string> BannerShown;
        /// <summary>
        /// Event for showing which banner has been shown
        /// Returns banner id and prefab instance
        /// </summary>
        public event Action<string, GameObject> BannerShownRef;

        /// <summary>
        /// Banner prefab root
        /// Can't be null
        /// </summary>
        public GameObject BannerPrefab { get { return _bannerPrefab; } }
        /// <summary>
        /// PlayerPrefs key whose value 1 records that a purchase was made; it stays set across app
        /// runs.
        /// </summary>
        private const string AdDisabled = "qwxascscsdcsdcsdcaaweqd";

        /// <summary>
        /// Set by the first Awake and used by Banner to run its coroutines; null until then.
        /// </summary>
        private static QuaroLorMain _instance;
        public static QuaroLorMain Instance { get { return _instance; } }

        private BannerStorage _storage;
        /// <summary>
        /// The banner currently or last shown; its Closed, InternetNotReachable and PageOpened
        /// events are relayed while subscribed.
        /// </summary>
        private Banner _banner;
        private IExternalAdvertisingNetwork _external;
        /// <summary>
        /// Each timer is Reset when its kind is shown and takes its Timeout, in minutes, from the
        /// downloaded settings.
        /// </summary>
        private BannerTimer _bannerTimer = new BannerTimer();
        private BannerTimer _videoTimer = new BannerTimer();
        /// <summary>
        /// Replaced whole when settings arrive; until then the gates use this default instance.
        /// </summary>
        private FrequencySettings _frequencySettings = new FrequencySettings();
        /// <summary>
        /// Counts shows for the life of this object; nothing here resets the counters, so the
        /// limits span the whole run.
        /// </summary>
        private readonly ShowStats _showStats = new ShowStats();
        private BannerTimer _externalTimer = new BannerTimer();

        #region Inspector values

        /// <summary>
        /// When false, IsSomethingPurchased always returns false, so purchases no longer block
        /// external ads.
        /// </summary>
        [SerializeField]
        private bool _disableExternalAdOnPurchase = true;

        /// <summary>
        /// Main banner root
        /// </summary>
        [SerializeField]
        private GameObject _bannerPrefab;

        /// <summary>
        /// Root object for banner screen
        /// </summary>
        [SerializeField]
        private Transform _bannerRoot;

        #endregion

        /// <summary>
        /// Must be called at first place
        /// Used to instantiate QuaroLorSystem object
        /// </summary>
        public void Awake()
        {
            // A second QuaroLorMain in a later scene removes only this component, not its
            // GameObject, and skips Init so IAP handlers are not subscribed twice.
            if (_instance != null)
            {
                Debug.LogWarning("[Banner] QuaroLorMain instance already created");
                Destroy(this);
                return;
            }
            _instance = this;

            // Keeps the object across scene loads, so the instance, timers and counters survive.
            DontDestroyOnLoad(gameObject);

            // Init must run before UpdateBanners because the settings callback hands _storage to
            // the banner info download.
            Init();

            UpdateBanners();
        }

        public void Start()
        {
            // Checks existing purchases on start; OnRestoreSucceeded repeats the check after a
            // restore.
            CheckIfAnythingPurchased();
        }

        public void OnDestroy()
        {
            // A duplicate destroyed in Awake also reaches this point. Removing its handlers, which
            // were never added, leaves the first instance's subscriptions intact.
            if (DRARITEC.IAP.IAPManager.IsInstanceAlive())
            {
                DRARITEC.IAP.IAPManager.Instance.PurchaseSucceeded -= OnPurchaseSucceeded;
                DRARITEC.IAP.IAPManager.Instance.RestoreSucceeded -= OnRestoreSucceeded;
            }
        }

        public void OnApplicationPause(bool isPaused)
        {
            // Runs only on resume, refreshing the settings and, if they are still enabled, the
            // banner info.
            if (!isPaused)
            {
                UpdateBanners();
            }
        }

        /// <summary>
        /// Use this method to determine if banner can be shown
        /// and ask user for internet
        /// </summary>
        public bool CanShowAnything()
        {
            if (!_frequencySettings.Enabled)
            {
                return false;
            }

            // Uses the same order and gates as ShowBannerIfPossible, so true means at least one
            // kind passes its checks.
            if (CanShowExternal())
            {
                return true;
            }

            if (CanShowVideo())
            {
                return true;
            }

            if (CanShowBanner())
            {
                return true;
            }

            return false;
        }


        public bool ShowBannerIfPossible(IParentalControl parentalControl = null)
        {
            if (!_frequencySettings.Enabled)
            {
                Debug.Log("[Banner] Ad disabled");
                return false;
            }

            // The first kind that shows wins. An external ad's count and timer are updated by
            // OnExternalAdShown rather than here.
            if (TryToShowExternal())
            {
                return true;
            }

            if (TryToShowVideo(parentalControl))
            {
                return true;
            }

            if (TryToShowBanner(parentalControl))
            {
                return true;
            }

            return false;
        }

        #region Hidden region

        private bool TryToShowExternal()
        {
            if (_external == null)
            {
                return false;
            }

            if (IsSomethingPurchased())
            {
                Debug.Log("[Banner] Something purchased or we are in paid app");
                return false;
            }

            if (!_externalTimer.TimeToShow())
            {
                Debug.Log("[Banner] Skip external ad - show time not exceeded");
                return false;
            }

            if (_showStats.ExternalsShown >= _frequencySettings.MaxExternalsPerSession)
            {
                Debug.Log("[Banner] Display limit reached for external ad");
                return false;
            }

            // The network's own answer decides the result.
            return _external.TryToShowAd();
        }

        private bool CanShowExternal()
        {
            if (_external == null)
            {
                return false;
            }

            if (IsSomethingPurchased())
            {
                return false;
            }

            if (!_externalTimer.TimeToShow())
            {
                return false;
            }

            if (_showStats.ExternalsShown >= _frequencySettings.MaxExternalsPerSession)
            {
                return false;
            }

            return _external.CanShowAnything();
        }

        private bool CanShowVideo()
        {
            if (!_videoTimer.TimeToShow())
            {
                return false;
            }

            if (_showStats.VideosShown >= _frequencySettings.MaxVideosPerSession)
            {
                return false;
            }

            return _storage.HasVideoToShow();
        }

        private bool CanShowBanner()
        {
            // The count is checked before the timer here; the result is the same as in
            // TryToShowBanner.
            if (_showStats.BannersShown >= _frequencySettings.MaxBannersPerSession)
            {
                return false;
            }

            if (!_bannerTimer.TimeToShow())
            {
                return false;
            }

            return _storage.HasBannerToShow();
        }

        private bool TryToShowVideo(IParentalControl parentalControl)
        {
            if (!_frequencySettings.Enabled)
            {
                Debug.Log("[Banner] Show videos disabled");
                return false;
            }

            if (!_videoTimer.TimeToShow())
            {
                Debug.Log("[Banner] Skip video - show time not exceeded");
                return false;
            }

            if (_showStats.VideosShown >= _frequencySettings.MaxVideosPerSession)
            {
                Debug.Log("[Banner] Banner video limit reached");
                return false;
            }

            _banner = _storage.GetVideoToShow();

            if (_banner == null)
            {
                Debug.Log("[Banner] No videos to show");
                return false;
            }

            // The timer restarts before Show, so a show that throws still starts a new interval.
            _videoTimer.Reset();

            // Handlers are attached before Show so events raised from then on reach the public
            // events; they are detached again if Show throws.
            _banner.Closed += OnBannerClosed;
            _banner.InternetNotReachable += OnInternetNotReachable;
            _banner.PageOpened += OnPageOpened;

            var bannerInstance = InstantiateBannerPrefab();

            try
            {
                // Show returns once the picture load has started, so the count rises even if the
                // picture later fails to load.
                _banner.Show(parentalControl, bannerInstance);
                _showStats.VideosShown++;
            }
            catch (Exception ex)
            {
                Debug.LogError("[Banner] Exception: " + ex);
                if (_bannerPrefab != null)
                {
                    Destroy(bannerInstance);
                }
                _banner.Closed -= OnBannerClosed;
                _banner.InternetNotReachable -= OnInternetNotReachable;
                _banner.PageOpened -= OnPageOpened;
                return false;
            }

            // Listeners are notified and true returned only when Show did not throw.
            BannerShown?.Invoke(_banner.Id);
            BannerShownRef?.Invoke(_banner.Id, bannerInstance);

            return true;
        }

        private bool TryToShowBanner(IParentalControl parentalControl)
        {
            if (!_frequencySettings.Enabled)
            {
                Debug.Log("[Banner] Show banners disabled");
                return false;
            }

            if (!_bannerTimer.TimeToShow())
            {
                Debug.Log("[Banner] Skip banner - show time not exceeded");
                return false;
            }

            // As on the video path, the limit is checked before fetching from storage.
            if (_showStats.BannersShown >= _frequencySettings.MaxBannersPerSession)
            {
                Debug.Log("[Banner] Banner display limit reached");
                return false;
            }

            _banner = _storage.GetBannerToShow();

            if (_banner == null)
            {
                Debug.Log("[Banner] No banners to show");
                return false;
            }

            // As for videos, the interval restarts before Show is attempted.
            _bannerTimer.Reset();

            _banner.Closed += OnBannerClosed;
            _banner.InternetNotReachable += OnInternetNotReachable;
            _banner.PageOpened += OnPageOpened;

            var bannerInstance = InstantiateBannerPrefab();

            try
            {
                _banner.Show(parentalControl, bannerInstance);
                _showStats.BannersShown++;
            }
            catch (Exception ex)
            {
                Debug.LogError("[Banner] Exception: " + ex);
                if (_bannerPrefab != null)
                {
                    Destroy(bannerInstance);
                }
                _banner.Closed -= OnBannerClosed;
                _banner.InternetNotReachable -= OnInternetNotReachable;
                _banner.PageOpened -= OnPageOpened;
                return false;
            }

            BannerShown?.Invoke(_banner.Id);
            BannerShownRef?.Invoke(_banner.Id, bannerInstance);

            return true;
        }

        private void Init()
        {
            Debug.Log("[Banner] Initializing banner system");
            // A missing prefab is only logged here; InstantiateBannerPrefab later reads its name
            // when a show is attempted.
            if (_bannerPrefab == null)
            {
                Debug.LogError("[Banner] Banner prefab not set!", this);
            }
            PictureCache.Init();
            _storage = new BannerStorage();
            // The first MonoBehaviour in the scene implementing IExternalAdvertisingNetwork is
            // used; without one, both external gates return false.
            _external = TryToFindExternalNetwork();
            if (_external != null)
            {
                _external.Init();
                _external.Shown += OnExternalAdShown;
                _external.Closed += OnExternalAdClosed;
            }

            // Purchases and restores feed the PlayerPrefs flag; OnDestroy removes these handlers.
            DRARITEC.IAP.IAPManager.Instance.PurchaseSucceeded += OnPurchaseSucceeded;
            DRARITEC.IAP.IAPManager.Instance.RestoreSucceeded += OnRestoreSucceeded;
        }

        private void OnPageOpened()
        {
            DispatchEvent(PageOpened);
        }

        private void OnInternetNotReachable()
        {
            DispatchEvent(InternetNotReachable);
        }


        private void OnBannerClosed()
        {
            // Detaches before forwarding so each handler runs once per shown banner.
            _banner.Closed -= OnBannerClosed;
            _banner.InternetNotReachable -= OnInternetNotReachable;
            _banner.PageOpened -= OnPageOpened;

            DispatchEvent(BannerClosed);
        }

        private void UpdateBanners()
        {
            // The callback may arrive later; until then the previous or default settings stay in
            // effect.
            StartCoroutine(FrequencySettings.DownloadBannerFrequency(OnFrequencyReceived));
        }

        private IExternalAdvertisingNetwork TryToFindExternalNetwork()
        {
            MonoBehaviour[] ads = FindObjectsOfType<MonoBehaviour>();
            foreach (var ad in ads)
            {
                var external = ad as IExternalAdvertisingNetwork;
                if (external != null)
                {
                    Debug.Log("[Banner] Found external network: " + ad.GetType());
                    return external;
                }
            }
            return null;
        }

        private void OnFrequencyReceived(FrequencySettings settings)
        {
            // Settings are stored before the Enabled check, so a disabled response blocks all
            // shows but keeps the old timeouts and skips the banner info download. For example, an
            // IntervalBetweenBanners of 5 gives the banner timer a 5-minute timeout.
            _frequencySettings = settings;
            Debug.Log("[Banner] Frequency settings received: " + _frequencySettings);

            if (!_frequencySettings.Enabled)
            {
                return;
            }

            _bannerTimer.Timeout = TimeSpan.FromMinutes(settings.IntervalBetweenBanners);
            _videoTimer.Timeout = TimeSpan.FromMinutes(settings.IntervalBetweenVideos);
            StartCoroutine(BannerInfoDownloader.DownloadBannerInfo(_storage));
            _externalTimer.Timeout = TimeSpan.FromMinutes(settings.IntervalBetweenExternals);
        }


        private void OnExternalAdShown()
        {
            // Runs for every Shown raised by the network, restarting the external interval and
            // adding one to its count.
            _externalTimer.Reset();
            _showStats.ExternalsShown++;
        }

        private void OnExternalAdClosed()
        {
            // External ad closes reach callers through the same BannerClosed event as banner
            // closes.
            DispatchEvent(BannerClosed);
        }

        private void DispatchEvent(Action evt)
        {
            if (evt != null)
            {
                evt();
            }
        }

        private bool IsSomethingPurchased()
        {
            if (!_disableExternalAdOnPurchase)
            {
                return false;
            }
            // Only the exact value 1 counts; a missing key reads as 0.
            return PlayerPrefs.GetInt(AdDisabled, 0) == 1;
        }

        private void OnPurchaseSucceeded(IProduct obj)
        {
            // Any product sets the flag, and nothing in this class clears it.
            PlayerPrefs.SetInt(AdDisabled, 1);
            PlayerPrefs.Save();
        }

        private void OnRestoreSucceeded()
        {
            CheckIfAnythingPurchased();
        }

        private void CheckIfAnythingPurchased()
        {
            var products = IAPManager.Instance.GetProducts();
            // A null product list leaves the flag unchanged.
            if (products == null)
            {
                return;
            }
            foreach (var product in products)
            {
                if (product.IsPurchased)
                {
                    OnPurchaseSucceeded(product);
                    // One purchased product is enough to set the flag.
                    break;
                }
            }
        }

        private GameObject InstantiateBannerPrefab()
        {
            // Reads the prefab and root names, so both must be set by the time a show reaches
            // here.
            Debug.Log("[Banner] Instantiating prefab " + _bannerPrefab.name + " with root " + _bannerRoot.name);
            var instance = Instantiate(_bannerPrefab, _bannerRoot);
            // Making it the last sibling draws it above earlier siblings under a UI canvas.
            instance.transform.SetAsLastSibling();
            return instance;
        }

        #endregion
    }
}
