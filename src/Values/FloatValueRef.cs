/*
 * Float field holding a constant or a FloatValue asset; a set asset wins.
 */
using System;
using UnityEngine;

namespace Values
{
    [Serializable]
    public class FloatValueRef : ValueReference<float, FloatValue>
    {
        public FloatValueRef()
        {
        }

        public FloatValueRef(float value) : base(value)
        {
        }
    }
}
