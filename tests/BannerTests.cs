using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using AppodealAds.Unity.Api;
using DRARITEC.InApp;
using DRARITEC.UI;
using Example;
using QuaroLor;
using UnityDI.SceneObjectBinding;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Cross-promotion banners and ads, from the start and BannerController.ShowBanner, with
    /// the stand-in server giving the settings, banners and pictures and receiving the statistics.
    /// </summary>
    public class BannerTests : IDisposable
    {
        private ExampleScene _scene;
        /// <summary>
        /// Banner ids in the order BannerShown reports them; xUnit makes a new instance per test,
        /// so each test starts with an empty list.
        /// </summary>
        private readonly List<string> _shown = new List<string>();

        public void Dispose()
        {
            StandInServer.Answers.Clear();
            StandInServer.AcceptReceipts = false;
        }

        /// <summary>
        /// Example: Frequency(true, 0, 0, 2, 1) allows 2 banners and no externals or videos per
        /// session, with an interval of 1 between banners; the other two intervals are always 0.
        /// </summary>
        private static string Frequency(bool enabled, int externals, int videos, int banners, double bannerInterval)
        {
            return "{\"Enabled\":" + (enabled ? "true" : "false") + ",\"MaxExternalsPerSession\":" + externals
                + ",\"MaxVideosPerSession\":" + videos + ",\"MaxBannersPerSession\":" + banners
                + ",\"IntervalBetweenExternals\":0,\"IntervalBetweenVideos\":0,\"IntervalBetweenBanners\":" + bannerInterval + "}";
        }

        /// <summary>
        /// The scene through the bootstrap; a few frames download the settings, the list and the pictures.
        /// </summary>
        private void StartScene(string frequency = null, Action<ExampleScene> build = null)
        {
            // Statistics are cleared at the start rather than in Dispose, so each test begins with
            // an empty list.
            StandInServer.Statistics.Clear();
            if (frequency != null)
            {
                StandInServer.Answers["banners/frequency"] = frequency;
            }
            _scene = TestScene.Create();
            if (build != null)
            {
                build(_scene);
            }
            _scene.Start();
            // Subscribed after Start, so only banners shown from this point on are collected.
            QuaroLorMain.Instance.BannerShown += _shown.Add;
            TestScene.Step(5);
        }

        private BannerView ShowBanner()
        {
            // Gives null when no BannerView is under the UI three frames after the request.
            _scene.BannerController.ShowBanner();
            TestScene.Step(3);
            return _scene.UIController.GetComponentInChildren<BannerView>();
        }

        private void CloseBanner(BannerView view)
        {
            view.OnCloseClick();
            TestScene.Step(3);
        }

        private void AnswerAgeQuestion(bool right)
        {
            var window = _scene.UIController.GetComponentInChildren<ParentControlWindow>();
            // The first two numbers in the question are multiplied, and a wrong answer adds 1: if
            // the text held 6 and 7, the right answer is 42 and the wrong one 43.
            var factors = Regex.Matches(window.GetComponentInChildren<Text>().text, @"\d+").Select(m => int.Parse(m.Value)).ToArray();
            window.Answer((factors[0] * factors[1] + (right ? 0 : 1)).ToString());
            TestScene.Step(3);
        }

        [Fact]
        public void ShowBanner_PlaysVideoThenShowsBanner_AndTapPassesAgeCheckToPage()
        {
            StartScene();

            var video = ShowBanner();
            Assert.EndsWith("setar.mp4", Handheld.LastMoviePath);
            // The shipped picture's 8 x 4 pixels; a failed load gives an 8 x 8 blank.
            Assert.Equal(32, ((Texture2D)video.GetComponentInChildren<RawImage>().texture).GetPixels32().Length);
            CloseBanner(video);
            Assert.Null(_scene.UIController.GetComponentInChildren<BannerView>());

            // The video waits for its own interval: the next call shows a picture banner.
            var banner = ShowBanner();
            // 103 is the video, and 101 is the picture banner shown next.
            Assert.Equal(new[] { "103", "101" }, _shown);
            banner.OnBannerClick();
            TestScene.Step(3);
            // A wrong answer opens no page and leaves the banner up, so it can be tapped again.
            AnswerAgeQuestion(false);
            Assert.Null(Application.LastOpenedUrl);
            Assert.NotNull(_scene.UIController.GetComponentInChildren<BannerView>());

            banner.OnBannerClick();
            TestScene.Step(3);
            AnswerAgeQuestion(true);
            Assert.EndsWith("/banners/pages/pirates", Application.LastOpenedUrl);
            Assert.Null(_scene.UIController.GetComponentInChildren<BannerView>());
            // Each tap sends a click, hence the two for 101, and only the right answer adds the
            // redirect.
            Assert.Equal(new[] { "103 view", "103 viewed", "101 view", "101 click", "101 click", "101 redirect" },
                StandInServer.Statistics);
        }

        [Fact]
        public void Banners_WaitForTheirInterval_AndStopAtTheSessionLimit()
        {
            // At most 2 banners per session, with an interval of 1 between them.
            StartScene(Frequency(true, 0, 0, 2, 1));

            CloseBanner(ShowBanner());
            // An immediate second request falls inside the interval and shows nothing.
            Assert.Null(ShowBanner());

            // After Step(1, 61f) the interval no longer blocks, so 102 follows; the third request,
            // after another such step, is blocked by the limit of 2.
            TestScene.Step(1, 61f);
            CloseBanner(ShowBanner());
            TestScene.Step(1, 61f);
            Assert.Null(ShowBanner());
            Assert.Equal(new[] { "101", "102" }, _shown);
        }

        [Fact]
        public void AdsDisabledOnTheServer_ShowNothingAfterResume()
        {
            StartScene(Frequency(true, 0, 0, 5, 0));
            // Banners are enabled at first, so something can be shown before the settings change.
            Assert.True(QuaroLorMain.Instance.CanShowAnything());

            // The banners stay downloaded; the settings fetched on resume turn everything off.
            StandInServer.Answers["banners/frequency"] = Frequency(false, 5, 5, 5, 0);
            Engine.Pause(true);
            Engine.Pause(false);
            TestScene.Step(3);

            Assert.False(QuaroLorMain.Instance.CanShowAnything());
            Assert.Null(ShowBanner());
            Assert.Empty(_shown);
        }

        [Fact]
        public void TapWithoutInternet_OpensTheDialog_AndSendsNoClick()
        {
            StartScene(Frequency(true, 0, 0, 1, 0));
            var banner = ShowBanner();

            // Reachability is dropped only after the banner is shown, so its view statistic has
            // already been sent.
            Application.SetInternetReachability(NetworkReachability.NotReachable);
            banner.OnBannerClick();
            TestScene.Step(3);

            var texts = _scene.UIController.GetComponentInChildren<DialogWindow>().GetComponentsInChildren<Text>();
            Assert.Equal(new[] { "No internet", "Please check your internet connection and try again." }, texts.Select(t => t.text));
            // No age check opens, and the view is the only statistic.
            Assert.Null(_scene.UIController.GetComponentInChildren<ParentControlWindow>());
            Assert.Equal(new[] { "101 view" }, StandInServer.Statistics);
        }

        [Fact]
        public void Purchase_TurnsExternalAdsOff()
        {
            // An AppodealAdapter is added before the start, and externals are allowed up to 5 per
            // session.
            StartScene(Frequency(true, 5, 0, 5, 0), scene => scene.Root("Ads").AddComponent<AppodealAdapter>());

            // With an ad loaded, the request shows the external ad and no BannerView appears.
            Appodeal.SetLoaded(true);
            Assert.Null(ShowBanner());
            Assert.Equal(1, Appodeal.ShowCount);

            StandInStore.NextPurchaseSucceeds = true;
            StandInStore.PurchaseReceipt = "test receipt";
            // Store, receipt and server are all set to succeed so that the purchase completes.
            StandInServer.AcceptReceipts = true;
            SceneObject.SceneContainer.Resolve<InAppPurchaseManager>().Purchase("com.fenbemex.bears3.team");
            TestScene.Step(3);

            // An ad is loaded again, yet ShowCount stays 1 and a picture banner appears: after the
            // purchase the external ad is no longer shown.
            Appodeal.SetLoaded(true);
            Assert.NotNull(ShowBanner());
            Assert.Equal(1, Appodeal.ShowCount);
            Assert.Equal(new[] { "101" }, _shown);
        }

        [Fact]
        public void BannerWithoutView_IsDestroyed_AndIsNotReportedShown()
        {
            StartScene(Frequency(true, 0, 0, 1, 0), scene =>
            {
                // A prefab with a Window but no BannerView replaces QuaroLorMain's _bannerPrefab.
                var bare = ExampleScene.Child(scene.Prefabs, "BareBanner");
                bare.AddComponent<Window>();
                ExampleScene.Set(scene.Prefabs.GetComponentInChildren<QuaroLorMain>(true), "_bannerPrefab", bare);
            });

            _scene.BannerController.ShowBanner();
            TestScene.Step(3);

            // Nothing is reported shown, no Window stays under the UI and no statistic is sent.
            Assert.Empty(_shown);
            Assert.Null(_scene.UIController.GetComponentInChildren<Window>());
            Assert.Empty(StandInServer.Statistics);
        }
    }
}
