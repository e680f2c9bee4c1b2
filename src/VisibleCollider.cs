using UnityEngine;

public class VisibleCollider : MonoBehaviour
{
    void OnDrawGizmos()
    {
        Gizmos.color = Color.green;

        BoxCollider collider = GetComponent("BoxCollider") as BoxCollider;
        // edge is the local minimum corner. Doubling its world-space distance from the centre
        // gives a box size that includes the transform's scale.
        Vector3 edge = collider.center - collider.size / 2;
        Vector3 edgePos = collider.transform.TransformPoint(edge);

        Vector3 centralPos = collider.transform.TransformPoint(collider.center);

        Gizmos.DrawWireCube(centralPos, (centralPos - edgePos) * 2);
    }
}
