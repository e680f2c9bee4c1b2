using UnityEngine;

public class VisibleCollider : MonoBehaviour
{
    void OnDrawGizmos()
    {
        Gizmos.color = Color.green;

        BoxCollider collider = GetComponent("BoxCollider") as BoxCollider;
        // edge is the local minimum corner. Doubling its world-space distance from the centre,
        // turned back into the collider's axes, gives a box size that includes the transform's scale.
        Vector3 edge = collider.center - collider.size / 2;
        Vector3 edgePos = collider.transform.TransformPoint(edge);

        Vector3 centralPos = collider.transform.TransformPoint(collider.center);

        // The box is drawn in the collider's axes, so a rotated collider gets a rotated box.
        Gizmos.matrix = Matrix4x4.TRS(centralPos, collider.transform.rotation, Vector3.one);
        Gizmos.DrawWireCube(Vector3.zero, Quaternion.Inverse(collider.transform.rotation) * (centralPos - edgePos) * 2);
    }
}
