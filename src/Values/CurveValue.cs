/*
 * Asset holding one shared animation curve, created from the Values menu.
 */
using UnityEngine;

namespace Values
{
    [CreateAssetMenu(fileName = "CurveValue", menuName = "Values/CurveValue")]
    public class CurveValue : Value<AnimationCurve>
    {
    }
}
