/*
 * Colour field holding a constant or a ColorValue asset; a set asset wins.
 */
using System;
using UnityEngine;

namespace Values
{
    [Serializable]
    public class ColorValueRef : ValueReference<Color, ColorValue>
    {
        public ColorValueRef()
        {
        }

        public ColorValueRef(Color value) : base(value)
        {
        }
    }
}
