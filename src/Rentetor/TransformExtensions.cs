using System.Collections;
using UnityEngine;

namespace Rentetor
{
    /// <summary>
    /// Position setters and position moves over time (game time) of transforms.
    /// </summary>
    public static class TransformExtensions
    {
        public static void SetPosition(this Component component, Vector3 position) => component.transform.position = position;

        public static void SetPosY(this Transform transform, float y)
        {
            var position = transform.position;
            position.y = y;
            transform.position = position;
        }

        public static void SetPosYLocal(this Transform transform, float y)
        {
            var position = transform.localPosition;
            position.y = y;
            transform.localPosition = position;
        }

        public static void SetScaleX(this Transform transform, float x)
        {
            var scale = transform.localScale;
            scale.x = x;
            transform.localScale = scale;
        }

        /// <summary>
        /// Moves the transform to the target over the duration; the curve (linear when null) maps the elapsed part
        /// of the duration to the part of the way done. The start is read from the world position, or from the
        /// local one when startInWorldSpace is false; the target is a world position, or a local one when
        /// endInWorldSpace is false. The transform ends exactly on the target.
        /// </summary>
        public static IEnumerator LerpPosition(this Transform transform, float duration, Vector3 target, AnimationCurve curve = null,
            bool startInWorldSpace = true, bool endInWorldSpace = true)
        {
            var start = startInWorldSpace ? transform.position : transform.localPosition;
            for (var elapsed = 0f; elapsed < duration; elapsed += Time.deltaTime)
            {
                if (transform == null)
                {
                    yield break;
                }
                var t = elapsed / duration;
                SetPosition(transform, Vector3.LerpUnclamped(start, target, curve != null ? curve.Evaluate(t) : t), endInWorldSpace);
                yield return null;
            }
            if (transform != null)
            {
                SetPosition(transform, target, endInWorldSpace);
            }
        }

        /// <summary>
        /// Moves the transform in a straight line to the target over the duration, raised along the way by the
        /// curve's value (world units) at each part of the duration, as for a jump arc.
        /// </summary>
        public static IEnumerator LerpPositionVerticalOffset(this Transform transform, float duration, Vector3 target,
            AnimationCurve verticalOffset)
        {
            var start = transform.position;
            for (var elapsed = 0f; elapsed < duration; elapsed += Time.deltaTime)
            {
                if (transform == null)
                {
                    yield break;
                }
                var t = elapsed / duration;
                transform.position = Vector3.Lerp(start, target, t) + Vector3.up * verticalOffset.Evaluate(t);
                yield return null;
            }
            if (transform != null)
            {
                transform.position = target;
            }
        }

        private static void SetPosition(Transform transform, Vector3 position, bool worldSpace)
        {
            if (worldSpace)
            {
                transform.position = position;
            }
            else
            {
                transform.localPosition = position;
            }
        }
    }
}
