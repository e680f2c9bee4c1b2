using UnityEngine;

namespace DRARITEC.UILibrary
{
    /// <summary>
    /// A tappable UI shape (the buy window keeps its current one).
    /// </summary>
    public class ButtonListener : MonoBehaviour
    {
    }
}
