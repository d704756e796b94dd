using System;
using System.Collections.Generic;
using UnityEngine;

namespace DTTools.Extensions
{
    /// <summary>
    /// Filling of the fixed-size arrays handed to shaders.
    /// </summary>
    public static class ShaderArrayExtensions
    {
        /// <summary>The coordinates as a shader vector, w carrying extra data.</summary>
        public static Vector4 ToVector4(this Vector3Int coordinates, float w = 0f) => new Vector4(coordinates.x, coordinates.y, coordinates.z, w);

        /// <summary>Resets every element to its default.</summary>
        public static void Clear<T>(this T[] array) => Array.Clear(array, 0, array.Length);

        /// <summary>Copies the values to the start of the array; values past its length are dropped.</summary>
        public static void FillArrayWith<T>(this T[] array, List<T> values)
        {
            var count = Math.Min(array.Length, values.Count);
            for (var i = 0; i < count; i++)
            {
                array[i] = values[i];
            }
        }
    }
}
