using System;
using UnityDI.SceneObjectBinding;

namespace DRARITEC.UI
{
    /// <summary>
    /// Base of the windows that <see cref="UIController"/> opens. Close raises Closing and destroys the
    /// window's object.
    /// </summary>
    public class Window : SceneObject
    {
        /// <summary>
        /// Raised by Close, before the window's object is destroyed.
        /// </summary>
        public event Action Closing;

        /// <summary>
        /// Unity's Start; windows fill their content here.
        /// </summary>
        public virtual void Start()
        {
        }

        /// <summary>
        /// Closes the window (its close button).
        /// </summary>
        public void Close()
        {
            if (Closing != null)
            {
                Closing();
            }
            Destroy(gameObject);
        }
    }
}
