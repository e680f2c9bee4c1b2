/*
 * Interactive object whose enable switch turns its whole GameObject on or off instead of a single
 * component.
 */
using QuabeVia.Manipulation;
using UnityEngine;


namespace DRARITEC.Manipulation.Drag {
    
    
    public class MovableObjectDragDetector : InteractiveObject {
        
        public MovableObjectDragDetector() {
        }
        
        public override void SetEnabled(bool enabled) {
            // Deactivating the GameObject also deactivates every child object beneath it in the
            // hierarchy.
            this.gameObject.SetActive(enabled);
        }
    }
}
