/*
 * Holds the outcome of a successful drop search: the landing point, the hit collider's layer and
 * tag, and whether water lay along the way.
 */
using UnityEngine;

namespace DRARITEC.Manipulation.Surface
{
    public class SurfaceInfo
    {
        public Vector3 LandingPos { get; set; }

        public int Layer { get; set; }

        public string Tag { get; set; }

        public bool InWater { get; set; }

        public Vector3 WaterHitPoint { get; set; }

        public override string ToString()
        {
            return $"{{Layer: {Layer}, Tag: {Tag}, Pos: {LandingPos}}}";
        }
    }
}
