/*
 * Wraps the Appodeal SDK as an IExternalAdvertisingNetwork that shows video ads and raises Shown
 * and Closed. Awake keeps the object across scene loads, registers it for rewarded and
 * non-skippable video callbacks, and initializes the SDK with the free key. TryToShowAd resets two
 * per-ad flags, shows a loaded video and starts a five-second timer. The SDK's shown callbacks
 * mark the video as started. Both the SDK close callbacks and the timer, when no start was marked,
 * go through NotifyClosed, and these flags are shared between them.
 */
using System;
using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;
using UnityEngine;

namespace QuaroLor
{
  public class AppodealAdapter : MonoBehaviour, IExternalAdvertisingNetwork, IRewardedVideoAdListener, 
    INonSkippableVideoAdListener
  {
    [SerializeField]
    private string _freeAppKey;
    [SerializeField]
    private string _paidAppKey;
    private bool _videoActuallyStarted;
    private bool _closedNotified;

    public event Action Shown;

    public event Action Closed;

    public void Awake()
    {
      // Keeps the adapter and its SDK callback registration alive across scene loads, which Unity
      // applies only to root GameObjects.
      DontDestroyOnLoad(this.gameObject);
      Appodeal.disableLocationPermissionCheck();
      Appodeal.setRewardedVideoCallbacks(this);
      Appodeal.setNonSkippableVideoCallbacks(this);
      Debug.Log("[Appodeal] initialize: " + this._freeAppKey);
      Appodeal.initialize(this._freeAppKey, 128);
    }

    public void Init()
    {
    }

    public bool TryToShowAd()
    {
      // The flags are reset before the checks, so even a failed attempt clears the previous ad's
      // state.
      this._videoActuallyStarted = false;
      this._closedNotified = false;
      // Returns false without raising Shown when no video is loaded or the SDK refuses to show.
      if (!this.CanShowVideo() || !Appodeal.show(128))
        return false;
      // Shown is raised as soon as show is accepted, separately from the SDK's own shown callback.
      this.Shown?.Invoke();
      this.StartCoroutine(this.AntiHangTimer());
      return true;
    }

    public bool CanShowAnything()
    {
      return this.CanShowVideo();
    }

    private bool CanShowVideo()
    {
      if (Appodeal.isLoaded(128))
        return true;
      Debug.Log("[Appodeal] Skip video: Video not loaded");
      return false;
    }

    private void NotifyClosed()
    {
      // Once per ad: a close after the anti-hang timer has already closed it is not raised again.
      if (this._closedNotified)
        return;
      this._closedNotified = true;
      this.Closed?.Invoke();
    }

    private System.Collections.IEnumerator AntiHangTimer()
    {
      // If a shown callback set _videoActuallyStarted within these 5 seconds, the timer does
      // nothing and closing waits for the SDK's close callback.
      yield return new WaitForSeconds(5f);
      if (!this._videoActuallyStarted)
      {
        Debug.Log("Ad not started after 5 seconds");
        this.NotifyClosed();
      }
    }

    void INonSkippableVideoAdListener.onNonSkippableVideoLoaded()
    {
      Debug.Log("[Appodeal] Non-skippable video loaded");
    }

    void INonSkippableVideoAdListener.onNonSkippableVideoFailedToLoad()
    {
      Debug.Log("[Appodeal] Non-skippable video failed to load");
    }

    void INonSkippableVideoAdListener.onNonSkippableVideoShown()
    {
      Debug.Log("[Appodeal] Non-skippable video shown");
      // Marking the start here keeps the anti-hang timer from closing an ad that is playing.
      this._videoActuallyStarted = true;
    }

    void INonSkippableVideoAdListener.onNonSkippableVideoFinished()
    {
      Debug.Log("[Appodeal] Non-skippable video finished");
    }

    void INonSkippableVideoAdListener.onNonSkippableVideoClosed(bool finished)
    {
      Debug.Log("[Appodeal] Non-skippable video closed");
      // Closed carries no arguments, so whether the video finished is not passed on.
      this.NotifyClosed();
    }

    void IRewardedVideoAdListener.onRewardedVideoLoaded()
    {
      Debug.Log("[Appodeal] Rewarded video loaded");
    }

    void IRewardedVideoAdListener.onRewardedVideoFailedToLoad()
    {
      Debug.Log("[Appodeal] Rewarded video failed to load");
    }

    void IRewardedVideoAdListener.onRewardedVideoShown()
    {
      Debug.Log("[Appodeal] Rewarded video shown");
      // Same start marking as for non-skippable video, so either ad kind stops the timer.
      this._videoActuallyStarted = true;
    }

    void IRewardedVideoAdListener.onRewardedVideoFinished(int amount, string name)
    {
      Debug.Log("[Appodeal] Rewarded video finished");
    }

    void IRewardedVideoAdListener.onRewardedVideoClosed(bool finished)
    {
      Debug.Log("[Appodeal] Rewarded video closed");
      this.NotifyClosed();
    }
  }
}
