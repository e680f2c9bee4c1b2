using System.Collections.Generic;
using UnityEngine;

namespace QuabeVia.UserInput
{
    /// <summary>
    /// The touches of the current frame.
    /// </summary>
    public class InputController : MonoBehaviour
    {
        public List<Touch> Touches => new List<Touch>(Input.touches);
    }
}
