// Stand-in for UnityEngine.Matrix4x4: a transform matrix, built from rotations, that can move points.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Keeps position, rotation and scale instead of Unity's sixteen float elements.
    /// </summary>
    [Serializable]
    public struct Matrix4x4
    {
        public Vector3 translation;
        public Quaternion rotation;
        public Vector3 scale;

        public static Matrix4x4 identity => TRS(Vector3.zero, Quaternion.identity, Vector3.one);

        public static Matrix4x4 TRS(Vector3 position, Quaternion rotation, Vector3 scale) =>
            new Matrix4x4 { translation = position, rotation = rotation, scale = scale };

        public static Matrix4x4 Rotate(Quaternion q) => TRS(Vector3.zero, q, Vector3.one);

        public bool isIdentity => translation == Vector3.zero && rotation == Quaternion.identity && scale == Vector3.one;
    }
}
