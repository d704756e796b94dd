using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Rentetor
{
    /// <summary>
    /// Setters and fades of sprite renderers; the Safe* calls ignore a missing (null or destroyed) renderer.
    /// </summary>
    public static class RendererExtensions
    {
        public static void SetAlpha(this SpriteRenderer renderer, float alpha) => renderer.color = renderer.color.SetAlpha(alpha);

        public static void SafeSetAlpha(this SpriteRenderer renderer, float alpha)
        {
            if (renderer != null)
            {
                renderer.SetAlpha(alpha);
            }
        }

        public static void SafeSetColor(this SpriteRenderer renderer, Color color)
        {
            if (renderer != null)
            {
                renderer.color = color;
            }
        }

        /// <summary>
        /// Sets rect to the world rect the renderer's sprite covers; false, leaving rect alone, for a
        /// missing renderer or one without a sprite.
        /// </summary>
        public static bool TryGetWorldRect(this SpriteRenderer renderer, ref Rect rect)
        {
            if (renderer == null || renderer.sprite == null)
            {
                return false;
            }
            Bounds bounds = renderer.bounds;
            rect = new Rect(bounds.min.x, bounds.min.y, bounds.size.x, bounds.size.y);
            return true;
        }

        public static void SafeSetSprite(this SpriteRenderer renderer, Sprite sprite)
        {
            if (renderer != null)
            {
                renderer.sprite = sprite;
            }
        }

        public static void SetSorting(this Renderer renderer, string sortingLayerName, int sortingOrder)
        {
            renderer.sortingLayerName = sortingLayerName;
            renderer.sortingOrder = sortingOrder;
        }

        public static void SetSorting(this SortingGroup group, string sortingLayerName, int sortingOrder)
        {
            group.sortingLayerName = sortingLayerName;
            group.sortingOrder = sortingOrder;
        }

        /// <summary>
        /// Sorts the renderers from the one drawn on top to the one drawn below: higher sorting layer first, then
        /// higher order in the layer.
        /// </summary>
        public static void SortByRenderingOrder<T>(this List<T> renderers) where T : Renderer
        {
            renderers.Sort((a, b) =>
            {
                var byLayer = SortingLayer.GetLayerValueFromID(b.sortingLayerID).CompareTo(SortingLayer.GetLayerValueFromID(a.sortingLayerID));
                return byLayer != 0 ? byLayer : b.sortingOrder.CompareTo(a.sortingOrder);
            });
        }

        /// <summary>Fades the renderer's color from its current one to the target over the duration (game time).</summary>
        public static IEnumerator Lerp(this SpriteRenderer renderer, Color target, float duration)
        {
            var start = renderer.color;
            for (var elapsed = 0f; elapsed < duration; elapsed += Time.deltaTime)
            {
                if (renderer == null)
                {
                    yield break;
                }
                renderer.color = Color.Lerp(start, target, elapsed / duration);
                yield return null;
            }
            if (renderer != null)
            {
                renderer.color = target;
            }
        }
    }
}
