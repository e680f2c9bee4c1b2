/*
 * Scene object that holds a serialized UI Outline reference and adds no behaviour of its own.
 */
using UnityDI.SceneObjectBinding;
using UnityEngine;
using UnityEngine.UI;

public class BlinkOutline : SceneObject
{
    [SerializeField] private Outline outline;
}
