/*
 * Curve field holding a constant curve or a CurveValue asset; a set asset wins.
 */
using System;
using UnityEngine;

namespace Values
{
    [Serializable]
    public class CurveValueRef : ValueReference<AnimationCurve, CurveValue>
    {
        public CurveValueRef()
        {
        }

        public CurveValueRef(AnimationCurve value) : base(value)
        {
        }
    }
}
