/*
 * Every frame, hides all children of this object while its box collider's bounds overlap the
 * camera's box collider, and shows them again once the bounds separate.
 */
using UnityEngine;
using UnityDI;
using UnityDI.SceneObjectBinding;

public class EnabligObject : SceneObject
{
    BoxCollider _boxCollider;
    BoxCollider _cameraBoxCollider;

    [Dependency]
    public Camera MainCamera
    {
        get;
        set;
    }

    public override void Awake()
    {
        base.Awake();

        _boxCollider = GetComponent<BoxCollider>();
        // MainCamera must already be set when Awake runs. This takes the first BoxCollider found
        // on the camera or its children.
        _cameraBoxCollider = MainCamera.GetComponentInChildren<BoxCollider>();
    }

    void Update()
    {
        var towerBounds = _boxCollider.bounds;
        var cameraBounds = _cameraBoxCollider.bounds;

        // This is an axis-aligned world-bounds test, so rotated boxes are compared by their
        // enclosing boxes.
        bool enable = !towerBounds.Intersects(cameraBounds);
        for(int i = 0;i < transform.childCount;i++)
        {
            var child = transform.GetChild(i);
            child.gameObject.SetActive(enable);
        }
    }
}
