/*
 * Holds a Vector3's x, y and z as public floats; the constructor and ToVector3 copy values between
 * the two forms.
 */
using UnityEngine;

namespace DRARITEC.State
{
    /// <summary>
    /// A Vector3 as plain JSON fields.
    /// </summary>
    public class SerializedVector3
    {
        public float X;
        public float Y;
        public float Z;

        /// <summary>
        /// Lets a deserializer create the object; X, Y and Z stay zero until set.
        /// </summary>
        public SerializedVector3()
        {
        }

        public SerializedVector3(Vector3 vector)
        {
            X = vector.x;
            Y = vector.y;
            Z = vector.z;
        }

        public Vector3 ToVector3()
        {
            return new Vector3(X, Y, Z);
        }
    }
}
