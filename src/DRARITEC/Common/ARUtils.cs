/*
 * Moves a plane GameObject to an ARKit plane anchor's world position and rotation, then fits its
 * child mesh to the anchor's extent and center. It returns the same object it was given.
 */
using UnityEngine;
using UnityEngine.XR.iOS;

namespace DRARITEC.Common
{
  public class ARUtils
  {
    public static GameObject UpdatePlaneWithAnchorTransform(GameObject plane, ARPlaneAnchor arPlaneAnchor)
    {
      plane.transform.position = UnityARMatrixOps.GetPosition(arPlaneAnchor.transform);
      plane.transform.rotation = UnityARMatrixOps.GetRotation(arPlaneAnchor.transform);
      MeshFilter meshFilter = plane.GetComponentInChildren<MeshFilter>();
      // Without a child MeshFilter, only the pose is updated.
      if (meshFilter != null)
      {
        // Extent is scaled by 0.1, so an extent of 2 by 3 gives a local scale of 0.2 by 0.3.
        meshFilter.gameObject.transform.localScale = new Vector3(arPlaneAnchor.extent.x * 0.1f, arPlaneAnchor.extent.y * 0.1f, arPlaneAnchor.extent.z * 0.1f);
        meshFilter.gameObject.transform.localPosition = new Vector3(arPlaneAnchor.center.x, arPlaneAnchor.center.y, -arPlaneAnchor.center.z);
      }
      return plane;
    }
  }
}
