/*
 * An empty PropertyAttribute that marks fields and carries no data.
 */
using UnityEngine;

namespace DRARITEC.Common.Attributes
{
  public class MinutesSecondsAttribute : PropertyAttribute
  {
  }
}
