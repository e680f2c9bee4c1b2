using UnityEngine;

namespace QuabeVia.Controller.Camera
{
    /// <summary>
    /// Moves the camera against the finger's drag, so the scene follows the finger.
    /// </summary>
    public class BaseScrollController : MonoBehaviour
    {
        [SerializeField]
        private float _unitsPerPixel = 0.01f;

        public void Scroll(Vector2 delta, Vector2 position)
        {
            transform.position -= transform.right * (delta.x * _unitsPerPixel);
        }
    }
}
