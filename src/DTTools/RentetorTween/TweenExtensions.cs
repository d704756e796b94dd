using System.Collections;
using Rentetor.Tools;
using UnityEngine;

namespace DTTools.RentetorTween
{
    public static class TweenExtensions
    {
        /// <summary>
        /// Moves a position by the offset over the duration (game time), writing the current position into the
        /// wrapper each frame, for a caller that applies it.
        /// </summary>
        public static IEnumerator LerpOffset(this Vector3 start, Vector3 offset, float duration, PoolableWrapper<Vector3> position)
        {
            for (var elapsed = 0f; elapsed < duration; elapsed += Time.deltaTime)
            {
                position.value = start + offset * (elapsed / duration);
                yield return null;
            }
            position.value = start + offset;
        }
    }
}
