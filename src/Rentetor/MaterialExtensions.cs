using System.Collections;
using UnityEngine;

namespace Rentetor
{
    public static class MaterialExtensions
    {
        /// <summary>
        /// Moves a float property from its current value to the target over the duration (game
        /// time), the progress shaped by the curve (linear without one).
        /// </summary>
        public static IEnumerator LerpFloat(this Material material, int nameID, float target, float duration, AnimationCurve curve)
        {
            float start = material.GetFloat(nameID);
            for (float elapsed = 0f; elapsed < duration; elapsed += Time.deltaTime)
            {
                float t = elapsed / duration;
                material.SetFloat(nameID, Mathf.LerpUnclamped(start, target, curve != null ? curve.Evaluate(t) : t));
                yield return null;
            }
            material.SetFloat(nameID, target);
        }
    }
}
