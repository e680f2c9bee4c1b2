/*
 * Slides the child panels of a UI curtain closed, runs the caller's action while it is closed,
 * then slides the panels open again. Start collects the panels and half the UI root's width, so it
 * must run before CloseOpenCurtain. The close tweens and the open coroutine share the stored
 * callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DRARITEC.UI;
using UnityDI.SceneObjectBinding;
using UnityEngine;

public class CurtainController : SceneObject
{
  private float _halfWidth;
  private List<RectTransform> _curtain;
  private Action _callback;
  [SerializeField]
  private float _timeClose = 1f;
  [SerializeField]
  private float _timeOpen = 1f;

  [UnityDI.Dependency]
  public UIController UiController { get; private set; }

  private void Start()
  {
    this._curtain = this.transform.GetComponentsInChildren<RectTransform>().ToList();
    // GetComponentsInChildren also returns this object's own RectTransform, so it is removed to
    // leave only the panels.
    this._curtain.Remove(this.GetComponent<RectTransform>());
    this._halfWidth = this.UiController.GetComponent<RectTransform>().rect.width / 2f;
  }

  public void CloseOpenCurtain(Action callback)
  {
    this._callback = callback;
    bool first = true;
    this._curtain.ForEach(c =>
    {
      // The sign of the product picks the side. With lossyScale.x and localScale.x both 1 and a
      // half width of 400, the panel goes to world x 400, and a negative product sends it to -400.
      float targetX = c.lossyScale.x * c.localScale.x * this._halfWidth;
      c.DOMoveX(targetX, this._timeClose).OnComplete(() =>
      {
        // The first panel to arrive is ignored and each later arrival starts the opening, so with
        // two panels it begins once both are closed.
        if (first)
        {
          first = false;
        }
        else
        {
          this.StartCoroutine(this.OpenCurtain());
        }
      });
    });
  }

  private IEnumerator OpenCurtain()
  {
    // The callback is cleared after it runs, so another run of this coroutine does not invoke it
    // again.
    if (this._callback != null)
    {
      this._callback();
      this._callback = null;
    }
    yield return new WaitForSeconds(0.1f);
    this._curtain.ForEach(c =>
    {
      // Each panel moves back from where it stands by its scaled half width, for example from 400
      // to 0 with lossyScale.x 1.
      float targetX = c.position.x - c.lossyScale.x * this._halfWidth;
      Debug.Log(targetX);
      c.DOMoveX(targetX, this._timeOpen);
    });
  }
}
