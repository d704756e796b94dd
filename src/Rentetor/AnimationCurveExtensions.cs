using UnityEngine;

namespace Rentetor
{
    public static class AnimationCurveExtensions
    {
        /// <summary>The time of the curve's last key (0 for a curve without keys).</summary>
        public static float GetDuration(this AnimationCurve curve) => curve.length == 0 ? 0f : curve.keys[curve.length - 1].time;
    }
}
