// Stand-in for UnityEngine.Gizmos: keeps each draw call (with its colour and matrix) in Gizmos.Calls.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Gizmos
    {
        /// <summary>The stand-in's own: one DrawWireCube call.</summary>
        public struct Call
        {
            public Vector3 Center;
            public Vector3 Size;
            public Color Color;
            public Matrix4x4 Matrix;
        }

        /// <summary>The stand-in's own: every draw call since Engine.Reset.</summary>
        public static readonly List<Call> Calls = new List<Call>();

        static Gizmos()
        {
            Engine.Resetting += () =>
            {
                Calls.Clear();
                color = Color.white;
                matrix = Matrix4x4.identity;
            };
        }

        public static Color color { get; set; } = Color.white;

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawWireCube(Vector3 center, Vector3 size) =>
            Calls.Add(new Call { Center = center, Size = size, Color = color, Matrix = matrix });
    }
}
