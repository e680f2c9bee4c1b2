/*
 * Disable starts a coroutine that waits _disableDelay seconds and then deactivates this
 * GameObject. Each call starts its own timer.
 */
using System.Collections;
using UnityEngine;

public class DisableGameObject : MonoBehaviour
{
  [SerializeField]
  private float _disableDelay;

  public void Disable()
  {
    this.StartCoroutine(this.WaitAndDisable());
  }

  private IEnumerator WaitAndDisable()
  {
    yield return new WaitForSeconds(this._disableDelay);
    this.gameObject.SetActive(false);
  }
}
