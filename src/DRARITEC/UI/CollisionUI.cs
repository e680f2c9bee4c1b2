using System;
using UnityEngine;

namespace DRARITEC.UI
{
    /// <summary>
    /// Collision handler for <see cref="CraftPanelTrigger"/>.
    /// </summary>
    public class CollisionUI : MonoBehaviour
    {

        #region Events

        /// <summary>
        /// Call when another collider touch this object.
        /// </summary>
        public event Action<GameObject> CollisionEnter;

        /// <summary>
        /// Call when another collider untouch this object.
        /// </summary>
        public event Action<GameObject> CollisionExit;
        #endregion

        #region MonoBehaviour
        private void OnTriggerEnter2D(Collider2D collision)
        {
            // Reports the other collider's object on enter.
            CollisionEnter?.Invoke(collision.gameObject);
        }

        private void OnTriggerExit2D(Collider2D collision)
        {
            CollisionExit?.Invoke(collision.gameObject);
        }
        #endregion
    }
}
