// Stands in for UnityDI.SceneObjectBinding.SceneObject: a MonoBehaviour that builds itself up from the scene's container.
using UnityEngine;

namespace UnityDI.SceneObjectBinding
{
    public class SceneObject : MonoBehaviour
    {
        /// <summary>The stand-in's own: the scene's container, set by the start (bootstrap).</summary>
        public static Container SceneContainer;

        public virtual void Awake()
        {
            SceneContainer?.BuildUp(this);
        }
    }
}
