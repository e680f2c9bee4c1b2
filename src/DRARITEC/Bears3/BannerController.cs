/*
 * Subscribes to QuaroLorMain's no-internet and banner-shown events in Start. It then answers them
 * by handing the banner's Window to UIController or by opening a localized dialog. ShowBanner
 * passes this object to QuaroLorMain as its parental-control handler.
 */
using System;
using DRARITEC.UI;
using QuaroLor;
using UnityDI;
using UnityDI.SceneObjectBinding;
using UnityEngine;
using UnityEngine.UI;
using UnityUi.Localization;

namespace DRARITEC.Bears3
{
  /// <summary>
  /// Routes banners, the parental age check and the no-internet dialog from QuaroLorMain into
  /// UIController windows.
  /// </summary>
  public class BannerController : SceneObject, IParentalControl
  {
    public event Action AgeConfirmed;

    [Dependency]
    public UIController UiController { get; set; }

    private void Start()
    {
      QuaroLorMain.Instance.InternetNotReachable += this.InternetNotReachable;
      QuaroLorMain.Instance.BannerShownRef += this.BannerShown;
    }

    public void ShowBanner()
    {
      QuaroLorMain.Instance.ShowBannerIfPossible(this);
    }

    private void BannerShown(String id, GameObject banner)
    {
      Window window = banner.GetComponent<Window>();
      this.UiController.AddBannerWindow(window);
    }

    public void ShowParentalControl()
    {
      // The as cast yields null if the opened window is not a ParentControlWindow.
      ParentControlWindow window = this.UiController.OpenWindow("ParentControlWindow") as ParentControlWindow;
      // This copies the handlers attached to AgeConfirmed at this moment. Handlers added to this
      // controller's event later are not invoked by this window.
      window.AgeConfirmed += this.AgeConfirmed;
      window.ShowParentalControl();
    }

    private void InternetNotReachable()
    {
      this.UiController.OpenDialog(Localization.Get("MESSAGE_TITLE_NO_INTERNET"), Localization.Get("MESSAGE_NO_INTERNET"), new String[0]);
    }
  }
}
