/*
 * On Start, resizes this object to cover its topmost ancestor Canvas. It then puts the object back
 * under its own parent at its old sibling index.
 */
using UnityEngine;



namespace DRARITEC.SafeArea
{

public class FullScreenBackground : MonoBehaviour
{

    void Start()
    {
        var parent = transform.parent;
        var siblingIndex = transform.GetSiblingIndex();

        var parentBase = transform;
        Transform canvasBase = null;

        while(parentBase.parent != null)
        {
            parentBase = parentBase.parent;
            if (parentBase.GetComponent<Canvas>() != null)
                canvasBase = parentBase;
        }

        if(canvasBase == null)
        {
            Debug.LogErrorFormat("Can't find canvas. Can't scale {0} to fullscreen mode.", gameObject);
            return;
        }

        
        // Under the canvas, the local anchors apply to the full canvas rect. Moving back with
        // world position kept holds that rect under the old parent.
        transform.SetParent(canvasBase, false);
        transform.SetParent(parent, true);
        transform.SetSiblingIndex(siblingIndex);
    }
}

}
