/*
 * Each time the object is enabled, waits Time seconds, one second at a time, and then deactivates
 * it. A Time of zero or less deactivates it at once.
 */
using System.Collections;
using UnityEngine;

public class TimeoutDisable : MonoBehaviour
{
  public int Time = 5;

  private void OnEnable()
  {
    this.StartCoroutine(this.StartLoop());
  }

  private IEnumerator StartLoop()
  {
    // Copying Time makes every enable count down from the full value.
    int time = this.Time;
    while (time > 0)
    {
      --time;
      yield return new WaitForSeconds(1f);
    }
    this.gameObject.SetActive(false);
  }
}
