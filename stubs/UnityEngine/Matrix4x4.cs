// Stand-in for UnityEngine.Matrix4x4: a pose built by TRS, keeping the columns its readers use
// (up, forward and the translation; column-vector layout, mRowColumn).

namespace UnityEngine
{
    public struct Matrix4x4
    {
        public float m01, m11, m21;
        public float m02, m12, m22;
        public float m03, m13, m23;

        public static Matrix4x4 identity => TRS(Vector3.zero, Quaternion.identity, Vector3.one);

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 y = q * Vector3.up * s.y, z = q * Vector3.forward * s.z;
            return new Matrix4x4
            {
                m01 = y.x, m11 = y.y, m21 = y.z,
                m02 = z.x, m12 = z.y, m22 = z.z,
                m03 = pos.x, m13 = pos.y, m23 = pos.z
            };
        }
    }
}
