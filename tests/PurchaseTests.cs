/*
 * Exercises in-app purchases end to end, both directly and through the buy window. Each test
 * builds a scene with Create, sets the static StandInStore and StandInServer flags, then calls
 * Start, which runs the scene and records every success report in _ended. Create must come before
 * Start, and store prices, owned items, platform and reachability are set between the two so that
 * initialization already sees them. Purchases go either through InAppPurchaseManager.Purchase or
 * through BuyFullVersionWindow, whose private fields are filled and read by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DRARITEC.Bears3.Stats;
using DRARITEC.IAP;
using DRARITEC.InApp;
using DRARITEC.UI;
using Example;
using UnityDI.SceneObjectBinding;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The buy window and in-app purchases, against the unpaid store stand-in and the
    /// validation stand-in server (which refuses unless a test sets AcceptReceipts).
    /// </summary>
    public class PurchaseTests : IDisposable
    {
        /// <summary>
        /// Product ids; the assertions show that the team pack unlocks CHA_Bunny and the track pack
        /// unlocks PROP_Ball.
        /// </summary>
        private const string Team = "com.fenbemex.bears3.team";
        private const string Track = "com.fenbemex.bears3.track";
        /// <summary>
        /// One entry per OnPurchaseSuccessObjs call, in order. Purchases that fail add a null
        /// entry.
        /// </summary>
        private readonly List<string[]> _ended = new List<string[]>();
        private ExampleScene _scene;
        private InAppPurchaseManager _inApp;

        public void Dispose()
        {
            // AcceptReceipts is static, so it is set back here after each test; xUnit disposes
            // every test instance.
            StandInServer.AcceptReceipts = false;
        }

        /// <summary>
        /// Builds the buy window under the scene's prefabs and sets each serialized field by name.
        /// Both faders and all four pack children of Two start inactive, and each text field gets
        /// its own Text child. The window is then appended to UIController's private prefab list so
        /// that OpenWindow can find it by name. The stat log is cleared so that assertions see only
        /// this test's stats.
        /// </summary>
        private ExampleScene Create()
        {
            _scene = TestScene.Create();
            var window = ExampleScene.Child(_scene.Prefabs, "BuyFullVersionWindow");
            window.AddComponent<RectTransform>();
            var buy = window.AddComponent<BuyFullVersionWindow>();
            foreach (var field in new[] { "_leftFader", "_rightFader" })
            {
                var fader = ExampleScene.Child(window, field).AddComponent<Image>();
                fader.gameObject.SetActive(false);
                ExampleScene.Set(buy, field, fader);
            }
            ExampleScene.Set(buy, "_color", new Color(0f, 0f, 0f, 0.5f));
            ExampleScene.Set(buy, "_fullBuy", ExampleScene.Child(window, "Full"));
            var two = ExampleScene.Child(window, "Two");
            ExampleScene.Set(buy, "_twoBuyItems", two);
            foreach (var pack in new[] { "Team", "Track", "Pirates", "SetAR" })
            {
                ExampleScene.Child(two, pack).SetActive(false);
            }
            foreach (var text in new[] { "_buyFullVersionOneItemText", "_buyFullVersionText", "_buyTeam", "_buyTrack", "_buyPirates", "_buySetAR" })
            {
                ExampleScene.Set(buy, text, ExampleScene.Child(window, text).AddComponent<Text>());
            }
            var prefabs = (List<Window>)typeof(UIController).GetField("_windowPrefabs", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(_scene.UIController);
            prefabs.Add(buy);
            StatSender.Instance.Sent.Clear();
            return _scene;
        }

        private void Start()
        {
            _scene.Start();
            _inApp = SceneObject.SceneContainer.Resolve<InAppPurchaseManager>();
            // The handler is attached after _scene.Start, so any report made during startup is not
            // recorded.
            _inApp.OnPurchaseSuccessObjs += objs => _ended.Add(objs);
        }

        private static IProduct Product(string id)
        {
            // First throws when no product has this id, so a missing product fails the test at
            // this call.
            return IAPManager.Instance.GetProducts().First(p => p.Id == id);
        }

        /// <summary>
        /// Only arms the store's side of the purchase; whether it counts still depends on
        /// StandInServer.AcceptReceipts.
        /// </summary>
        private static void StorePays(string receipt)
        {
            StandInStore.NextPurchaseSucceeds = true;
            StandInStore.PurchaseReceipt = receipt;
        }

        private BuyFullVersionWindow OpenWindow(string offer, string source)
        {
            // SetBuyObject chooses the offer and the stat source, and one step lets the window
            // show them before the test reads its texts.
            var window = (BuyFullVersionWindow)_scene.UIController.OpenWindow("BuyFullVersionWindow");
            window.SetBuyObject(offer, source);
            TestScene.Step(1);
            return window;
        }

        private static Text Field(BuyFullVersionWindow window, string name)
        {
            // Reads a private Text field of the window by reflection, because the window does not
            // expose it.
            return (Text)typeof(BuyFullVersionWindow).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(window);
        }

        [Fact]
        public void StartAndPurchase_ValidatedByServer_MarksPurchasedConfirmsAndKeepsIt()
        {
            Create();
            Start();
            Assert.False(_inApp.IsPurchasableObjectAvailable("CHA_Bunny"));
            StorePays("receipt-team-1");
            StandInServer.AcceptReceipts = true;

            // The nested Purchase(Track) runs inside the success handler and returns false, so a
            // second purchase cannot start while the first is still completing.
            bool? secondStarted = null;
            _inApp.OnPurchaseSuccessId += id => secondStarted = _inApp.Purchase(Track);

            Assert.True(_inApp.Purchase(Team));

            Assert.False(secondStarted);

            // After validation the pack is purchased and its object is available, the store has
            // confirmed the transaction, and PlayerPrefs keeps IAP_ plus the id as 1.
            Assert.True(Product(Team).IsPurchased);
            Assert.True(_inApp.IsPurchasableObjectAvailable("CHA_Bunny"));
            Assert.Equal(new[] { "CHA_Bunny" }, _ended.Single());
            Assert.Equal(new[] { Team }, StandInStore.Confirmed);
            Assert.Equal(1, PlayerPrefs.GetInt("IAP_" + Team));
        }

        [Fact]
        public void AListenerThatThrows_LeavesThePurchaseConfirmed_AndTheNextOneGoesThrough()
        {
            Create();
            Start();
            StorePays("receipt-team-1");
            StandInServer.AcceptReceipts = true;
            // A PurchaseSucceeded listener that throws stops neither the confirmation of this
            // purchase nor the next purchase: both ids end up confirmed, in order.
            Action<IProduct> fails = product => throw new InvalidOperationException("a listener's fault");
            IAPManager.Instance.PurchaseSucceeded += fails;
            _inApp.Purchase(Team);
            IAPManager.Instance.PurchaseSucceeded -= fails;
            StorePays("receipt-track-1");
            _inApp.Purchase(Track);

            Assert.Equal(new[] { Team, Track }, StandInStore.Confirmed);
        }

        [Fact]
        public void Purchase_UnpaidOrRefusedByValidation_FailsAndConfirmsNothing()
        {
            Create();
            Start();
            // Without StorePays the store fails the purchase; with it, the server still refuses.
            // Purchase returns true both times because it only reports that a purchase started,
            // and each failure is reported with null objects.
            Assert.True(_inApp.Purchase(Team));
            StorePays("made-by-test");
            Assert.True(_inApp.Purchase(Team));

            Assert.Equal(new[] { Team, Team }, StandInStore.Purchases);
            Assert.Equal(new string[][] { null, null }, _ended);
            Assert.False(Product(Team).IsPurchased);
            Assert.Empty(StandInStore.Confirmed);
        }

        [Fact]
        public void Purchase_DuplicateTransaction_ReportsSuccessWithoutMarkingPurchased()
        {
            Create();
            Start();
            // DuplicateTransaction still delivers PROP_Ball to the player, yet the product is not
            // marked purchased.
            StandInStore.FailureReason = PurchaseFailureReason.DuplicateTransaction;
            Assert.True(_inApp.Purchase(Track));

            Assert.Equal(new[] { "PROP_Ball" }, _ended.Single());
            Assert.False(Product(Track).IsPurchased);
        }

        [Fact]
        public void InitFailure_NoPurchaseStarts()
        {
            Create();
            // A failure set before Start raises InitFailed once. Purchase then returns false and
            // nothing reaches the store.
            StandInStore.InitializeFailure = InitializationFailureReason.PurchasingUnavailable;
            var failed = 0;
            IAPManager.Instance.InitFailed += () => failed++;
            Start();

            Assert.Equal(1, failed);
            Assert.False(_inApp.Purchase(Team));
            Assert.Empty(StandInStore.Purchases);
        }

        [Fact]
        public void Restore_ReplaysOwned_PurchasedOnlyWhatServerAccepts()
        {
            Create();
            Start();
            StandInStore.Owned[Team] = "receipt-team-2";
            // Both ids are replayed by the restore, but only the team one ends up purchased and
            // reported, and RestoreSucceeded fires once.
            StandInStore.Owned[Track] = "";
            var restored = 0;
            IAPManager.Instance.RestoreSucceeded += () => restored++;
            StandInServer.AcceptReceipts = true;

            IAPManager.Instance.RestorePurchases();

            Assert.Equal(1, restored);
            Assert.Equal(new[] { "CHA_Bunny" }, _ended.Single());
            Assert.True(Product(Team).IsPurchased);
            Assert.False(Product(Track).IsPurchased);
        }

        [Theory]
        [InlineData(RuntimePlatform.IPhonePlayer, true)]
        [InlineData(RuntimePlatform.Android, false)]
        public void PurchasedState_OnIosFromAppStoreReceipt_ElsewhereFromKeptValidatedPurchase(RuntimePlatform platform, bool purchased)
        {
            Create();
            // On iPhone the purchased state is read from the app receipt, and AppleValidator
            // answers it with Team, so the pack is purchased at start. On Android the same receipt
            // leaves Team unpurchased, because this test keeps no validated purchase.
            Application.SetPlatform(platform);
            StandInStore.AppReceipt = Convert.ToBase64String(Encoding.UTF8.GetBytes("app-receipt-by-test"));
            AppleValidator.StandInAnswer = new AppleReceipt(new AppleInAppPurchaseReceipt(Team, DateTime.MinValue));
            Start();

            Assert.Equal(purchased, Product(Team).IsPurchased);
        }

        [Fact]
        public void BuyWindow_PricesOfferStatsAndPurchase_ClosesOnSuccess()
        {
            Create();
            // Prices must be set before Start so the store loads them. No price is set for the
            // pirates pack, so its text ends right after "for".
            StandInStore.Prices[Team] = "$1.99";
            Start();
            var window = OpenWindow(Team, "Shop");

            Assert.Equal("Bear team for $1.99", Field(window, "_buyTeam").text);
            Assert.Equal("Pirates for ", Field(window, "_buyPirates").text);
            Assert.True(window.transform.Find("Two").Find("Team").gameObject.activeSelf);
            StorePays("receipt-team-3");
            StandInServer.AcceptReceipts = true;
            // A successful buy destroys the window, which Unity's == then reports as null. It also
            // sends two stats: the offer shown with its Shop source, then the purchase.
            window.BuyObject(Team);
            TestScene.Step(1);

            Assert.True(window == null);
            Assert.Equal(new[] { "Offer_show Char_offer Shop", "IAP Char Shop" }, StatSender.Instance.Sent);
        }

        [Fact]
        public void BuyWindow_NoInternetNoSourceAndFailedPurchase_FadesBackAndSendsNoStats()
        {
            Create();
            // Set before Start, no reachability makes the track text ask for a connection instead
            // of a price.
            Application.SetInternetReachability(NetworkReachability.NotReachable);
            Start();
            var window = OpenWindow(Track, null);

            Assert.Equal("Race track: connect to the internet to see the price", Field(window, "_buyTrack").text);
            window.BuyObject(Track);
            // Buying shows the right fader. Within five steps the failed purchase fades it back,
            // the window stays open, and with a null source no stat is sent.
            var fader = window.transform.Find("_rightFader").gameObject;
            Assert.True(fader.activeSelf);
            TestScene.Step(5);

            Assert.False(window == null);
            Assert.False(fader.activeSelf);
            Assert.Empty(StatSender.Instance.Sent);
        }

        [Fact]
        public void BuyWindow_RandomOffer_PicksTheOnlyPackNotPurchased()
        {
            Create();
            // Three packs are marked bought in PlayerPrefs and owned in the store, so
            // RandomBuyObject has only SetAR left. Its show stat then uses the AR_items_tapped
            // source.
            foreach (var id in new[] { Team, Track, "com.fenbemex.bears3.pirates" })
            {
                PlayerPrefs.SetInt("IAP_" + id, 1);
                StandInStore.Owned[id] = "kept-" + id;
            }
            Start();
            var window = (BuyFullVersionWindow)_scene.UIController.OpenWindow("BuyFullVersionWindow");
            window.RandomBuyObject();

            Assert.True(window.transform.Find("Two").Find("SetAR").gameObject.activeSelf);
            Assert.Equal(new[] { "Offer_show AR_offer AR_items_tapped" }, StatSender.Instance.Sent);
        }
    }
}
