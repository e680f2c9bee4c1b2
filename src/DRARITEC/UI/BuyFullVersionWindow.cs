/*
 * Shows an in-app purchase offer, either the full-version offer alone or one item offer inside a
 * two-item layout, with price labels filled from the IAP store's product list. Start subscribes to
 * two purchase-manager events and removes both on Closing, so a closed window stops reacting to
 * purchase callbacks. SetBuyObject chooses which offer is visible, sends an "Offer_show" stat and
 * stores the source that OnPurchaseSuccessId later reports with the "IAP" stat. BuyObject starts a
 * purchase and, in the two-item layout, fades a fader over one side. OnPurchaseEnded then closes
 * the window on success, or fades both faders out when it receives a null array.
 */
using DG.Tweening;
using DRARITEC;
using DRARITEC.Bears3.Stats;
using DRARITEC.IAP;
using DRARITEC.InApp;
using DRARITEC.UILibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityDI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityUi.Localization;

namespace DRARITEC.UI
{
    using Localization = UnityUi.Localization.Localization;

    /// <summary>
    /// Buy full version window controller.
    /// </summary>
    public class BuyFullVersionWindow : Window
    {
        #region Const

        /// <summary>
        /// Length in seconds of every fader colour tween, both fading in and fading out.
        /// </summary>
        const float FaderDuration = 0.2f;

        #endregion

        #region Fields

        /// <summary>
        /// Overlay faded in over the full-version side when that purchase starts in the two-item
        /// layout; _rightFader covers every other product.
        /// </summary>
        [SerializeField]
        private Image _leftFader;
        [SerializeField]
        private Image _rightFader;
        /// <summary>
        /// Colour the faders tween to when fading in; fading out tweens them to transparent black
        /// instead.
        /// </summary>
        [SerializeField]
        private Color _color;
        /// <summary>
        /// Layout shown for the full-version-only offer; SetBuyObject shows it and hides
        /// _twoBuyItems when no product id is given.
        /// </summary>
        [SerializeField]
        private GameObject _fullBuy;
        [SerializeField]
        private GameObject _twoBuyItems;
        /// <summary>
        /// Receives the same localized full-version text as _buyFullVersionText, so both layouts
        /// show the same price.
        /// </summary>
        [SerializeField]
        private Text _buyFullVersionOneItemText;
        [SerializeField]
        private Text _buyFullVersionText;
        [SerializeField]
        private Text _buyTeam;
        [SerializeField]
        private Text _buyTrack;
        [SerializeField]
        private Text _buyPirates;
        [SerializeField]
        private Text _buySetAR;

        [SerializeField]
        private float _timeOpenParent;
        [SerializeField]
        private Vector2 _beginParent;
        [SerializeField]
        private Vector2 _endParent;

        private ButtonListener _currentShape;
        private EventTrigger _downBtn;
        private EventTrigger _upBtn;

        /// <summary>
        /// Set only when the full-version-only layout is chosen; while true, BuyObject skips the
        /// fader animation.
        /// </summary>
        private bool _onePurchaseItem;
        private bool _isPurchased;

        /// <summary>
        /// Stat source recorded by SetBuyObject; OnPurchaseSuccessId sends no IAP event while this
        /// is null or empty.
        /// </summary>
        private string _source;
        #endregion

        #region Properties

        /// <summary>
        /// Invoke when object is purchase.
        /// </summary>
        public event Action<string[]> BuyObjectAction;

        /// <summary>
        /// Inap purchase manager.
        /// </summary>
        [Dependency]
        public InAppPurchaseManager InAppManager { get; set; }

        public bool IsPurchased
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region MonoBehaviour

        /// <summary>
        /// Initialization.
        /// </summary>
        public override void Start()
        {
            base.Start();

            UpdateLocalization();
            
            // InAppManager must already be injected by this point because it is dereferenced here
            // and in UpdateLocalization; the Closing handler removes exactly these two
            // subscriptions.
            InAppManager.OnPurchaseSuccessObjs += OnPurchaseEnded;
            InAppManager.OnPurchaseSuccessId += OnPurchaseSuccessId;
            Closing += () =>
                        {
                            InAppManager.OnPurchaseSuccessObjs -= OnPurchaseEnded;
                            InAppManager.OnPurchaseSuccessId -= OnPurchaseSuccessId;
                        };
        }

        /// <summary>
        /// Update localization.
        /// </summary>
        private void UpdateLocalization()
        {
            // If any of these labels is unassigned, the method logs an error and leaves every
            // label with its scene text.
            if (_buyFullVersionText == null ||
                _buyTeam == null ||
                _buyTrack == null ||
                _buyPirates == null ||
                _buySetAR == null)
            {
                Debug.LogError("Localization text field not found");
                return;
            }
            // Online, each label takes the first product whose id contains its keyword; if no
            // product matches, the label falls back to the offline text instead of showing a
            // price. For example, a product whose id contains "track" fills INAPP_BUY_TRACK with
            // its LocalizedPrice.
            if (InAppManager.HasInternetConnection()) 
            {
                var products = IAPManager.Instance.GetProducts();

                // Contains matches substrings, so any id that includes "fullversion" counts, and
                // the first such product in list order supplies the price.
                var product = products.FirstOrDefault(product_ => product_.Id.Contains("fullversion"));
                string localizeText = product == null ? Localization.Get("INAPP_BUY_FULLVERSION_NON_INTERNET") : Localization.Format("INAPP_BUY_FULLVERSION", product.LocalizedPrice);
                _buyFullVersionOneItemText.text = localizeText;
                _buyFullVersionText.text = localizeText;

                product = products.FirstOrDefault(product_ => product_.Id.Contains("track"));
                _buyTrack.text = product == null ? Localization.Get("INAPP_BUY_TRACK_NON_INTERNET") : Localization.Format("INAPP_BUY_TRACK", product.LocalizedPrice);

                product = products.FirstOrDefault(product_ => product_.Id.Contains("pirates"));
                _buyPirates.text = product == null ? Localization.Get("INAPP_BUY_PIRATES_NON_INTERNET") : Localization.Format("INAPP_BUY_PIRATES", product.LocalizedPrice); ;

                product = products.FirstOrDefault(product_ => product_.Id.Contains("setar"));
                _buySetAR.text = product == null ? Localization.Get("INAPP_BUY_SETAR_NON_INTERNET") : Localization.Format("INAPP_BUY_SETAR", product.LocalizedPrice);

                product = products.FirstOrDefault(product_ => product_.Id.Contains("team"));
                _buyTeam.text = product == null ? Localization.Get("INAPP_BUY_TEAM_NON_INTERNET") : Localization.Format("INAPP_BUY_TEAM", product.LocalizedPrice);
            }
            else
            {
                // Without a connection, every label uses its _NON_INTERNET key and no product
                // lookup happens.
                string localizeText = Localization.Get("INAPP_BUY_FULLVERSION_NON_INTERNET");
                _buyFullVersionOneItemText.text = localizeText;

                _buyFullVersionText.text = localizeText;
                _buyTrack.text = Localization.Get("INAPP_BUY_TRACK_NON_INTERNET");
                _buyPirates.text = Localization.Get("INAPP_BUY_PIRATES_NON_INTERNET"); ;
                _buySetAR.text = Localization.Get("INAPP_BUY_SETAR_NON_INTERNET");
                _buyTeam.text = Localization.Get("INAPP_BUY_TEAM_NON_INTERNET");
            }
        }

        /// <summary>
        /// Set pack gameObj
        /// </summary>
        public void RandomBuyObject()
        {
            // Collects the ids of products not yet purchased, leaving out any id containing
            // "fullversion", and then shows one of them at random.
            List<string> list = new List<string>();
            IEnumerable<IProduct> products = IAPManager.Instance.GetProducts();
            foreach (IProduct product in products)
            {
                if (product.Id.Contains("fullversion")) continue;
                if (!product.IsPurchased)
                    list.Add(product.Id);
            }
            // When every item is already purchased, the window is left unchanged and no stat is
            // sent.
            if(list.Count > 0)
            {
                // The integer Random.Range excludes its upper bound, so with 3 candidates it
                // returns 0, 1 or 2. No source is passed here, so the team, track and pirates
                // branches log an error and leave _source null.
                string productId = list[UnityEngine.Random.Range(0, list.Count)];
                SetBuyObject(productId);
            }
           
        }
        /// <summary>
        /// Set pack gameObj
        /// </summary>
        /// <param name="obj"> Without param will active "_fullBuy" object in window </param>
        public void SetBuyObject(string obj = null, string sourceParametre = null)
        {
            // Keywords are tested in the order team, track, pirates, setar, so an id containing
            // several keywords takes the first matching branch; an id matching none changes
            // nothing and leaves _source as it was.
            if (string.IsNullOrEmpty(obj))
            {
                _fullBuy.SetActive(true);
                _twoBuyItems.SetActive(false);
                _onePurchaseItem = true;
                StatSender.Instance.SendEvent("Offer_show", "Full_version", new[] { "Main_screen" });
                _source = "Main_screen";
            }
            else if (obj.Contains("team"))
            {
                // Only the matching child of _twoBuyItems is activated; the container itself and
                // its other children keep their current state.
                _twoBuyItems.transform.Find("Team").gameObject.SetActive(true);
                // With no source, the offer stat is skipped but the empty value is still stored in
                // _source, so the later IAP stat for this purchase is skipped too.
                if (string.IsNullOrEmpty(sourceParametre))
                {
                    Debug.LogError("Can't sent stat event. Need SourceParametre to send event");
                }
                else
                {
                    StatSender.Instance.SendEvent("Offer_show", StatsUtility.GetEvent("Char", "offer"), new[] { sourceParametre });
                }
                _source = sourceParametre;
            }
            else if (obj.Contains("track"))
            {
                _twoBuyItems.transform.Find("Track").gameObject.SetActive(true);
                if (string.IsNullOrEmpty(sourceParametre))
                {
                    Debug.LogError("Can't sent stat event. Need SourceParametre to send event");
                }
                else
                {
                    StatSender.Instance.SendEvent("Offer_show", StatsUtility.GetEvent("Track", "offer"), new[] { sourceParametre });
                }
                _source = sourceParametre;
            }
            else if (obj.Contains("pirates"))
            {
                _twoBuyItems.transform.Find("Pirates").gameObject.SetActive(true);
                if (string.IsNullOrEmpty(sourceParametre))
                {
                    Debug.LogError("Can't sent stat event. Need SourceParametre to send event");
                }
                else
                {
                    StatSender.Instance.SendEvent("Offer_show", StatsUtility.GetEvent("Pirate", "offer"), new[] { sourceParametre });
                }
                _source = sourceParametre;
            }
            else if (obj.Contains("setar"))
            {
                _twoBuyItems.transform.Find("SetAR").gameObject.SetActive(true);
                // The AR set branch ignores sourceParametre and always uses the fixed source
                // "AR_items_tapped".
                StatSender.Instance.SendEvent("Offer_show", StatsUtility.GetEvent("AR", "offer"), new[] { "AR_items_tapped" });
                _source = "AR_items_tapped";
            }
        }

        /// <summary>
        /// Buy objs by <see cref="InAppPurchaseManager"/> ID.
        /// </summary>
        public void BuyObject(string obj)
        {
            // If Purchase returns false, nothing else happens; the full-version-only layout never
            // shows a fader either.
            bool status = InAppManager.Purchase(obj);
            if (!status)
                return;
            if (_onePurchaseItem)
                return;
            // An id containing the full-version product id uses the left fader; every other id
            // uses the right fader.
            bool isFullPack = obj.Contains("com.fenbemex.bears3.fullversion");
            FadeFader(!isFullPack ? _rightFader : _leftFader, true);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Fade fader.
        /// </summary>
        /// <param name="fader"> Image fader.</param>
        /// <param name="fadeIn">Fade in image.</param>
        private void FadeFader(Image fader, bool fadeIn)
        {
            // When fading in, the fader is activated first so the tween is visible. When fading
            // out, it is deactivated only after the tween completes, so the fade can play out.
            if (fadeIn)
            {
                fader.gameObject.SetActive(true);
            }
            Tweener tween = fader.DOColor(fadeIn ? _color : new Color(0f, 0f, 0f, 0f), FaderDuration);
            if (!fadeIn)
            {
                tween.OnComplete(() => fader.gameObject.SetActive(false));
            }
        }

        /// <summary>
        /// Occur on purchase end.
        /// </summary>
        /// <param name="objs">Purchased objs.</param>
        private void OnPurchaseEnded(string[] objs)
        {
            // A null array from the purchase manager means failure; any array, even an empty one,
            // counts as success.
            if (objs == null)
            {
                OnPurchaseFailed();
            }
            else
            {
                OnPurchaseSuccess();
            }
        }

        /// <summary>
        /// On purchase success.
        /// </summary>
        private void OnPurchaseSuccess()
        {
            _isPurchased = true;
            Close();
        }

        /// <summary>
        /// On purchase failed.
        /// </summary>
        private void OnPurchaseFailed()
        {
            // Both faders are faded out because a failure callback does not say which side started
            // the purchase.
            FadeFader(_leftFader, false);
            FadeFader(_rightFader, false);
        }

        private void OnPurchaseSuccessId(string purchaseId)
        {
            // Maps the purchased id to a stat name through StatsUtility; the event is dropped with
            // an error if either that name or the stored _source is empty.
            string stat = StatsUtility.GetPurchaseParametre(purchaseId);
            if (string.IsNullOrEmpty(stat) || string.IsNullOrEmpty(_source))
            {
                Debug.LogError("Can't send purchase event. Incorrect parametres.");
                return;
            }
            StatSender.Instance.SendEvent("IAP", stat, new[] { _source });
        }

        #endregion
    }
}
