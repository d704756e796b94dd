using UnityEngine;

namespace Rentetor
{
    public static class RectTransformExtensions
    {
        public static void SafeSetAnchorMin(this RectTransform rect, Vector2 anchorMin)
        {
            if (rect != null)
            {
                rect.anchorMin = anchorMin;
            }
        }

        public static void SafeSetAnchorMax(this RectTransform rect, Vector2 anchorMax)
        {
            if (rect != null)
            {
                rect.anchorMax = anchorMax;
            }
        }

        /// <summary>Makes the rect fill its parent: full anchors, no offsets, unit scale, no rotation.</summary>
        public static void ResetLocalRect(this RectTransform rect)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            rect.localScale = Vector3.one;
            rect.localRotation = Quaternion.identity;
        }

        /// <summary>The rect in world space (its local rect through the transform; rotation is not taken into account).</summary>
        public static Rect GetWorldRect(this RectTransform rect)
        {
            var local = rect.rect;
            var min = rect.TransformPoint(local.min);
            var max = rect.TransformPoint(local.max);
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }
    }
}
