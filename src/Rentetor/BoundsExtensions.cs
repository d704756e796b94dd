/*
 * Merges and offsets integer bounds and unions rects, each call returning a new value and leaving
 * its inputs unchanged.
 */
using UnityEngine;

namespace Rentetor
{
    public static class BoundsExtensions
    {
        /// <summary>The smallest bounds holding both.</summary>
        public static BoundsInt Merge(this BoundsInt bounds, BoundsInt other)
        {
            var min = Vector3Int.Min(bounds.min, other.min);
            var max = Vector3Int.Max(bounds.max, other.max);
            // BoundsInt takes a position and a size, so the size is max minus min; for example,
            // (0,0,0) size (2,2,1) merged with (3,1,0) size (1,1,1) gives min (0,0,0), max (4,2,1)
            // and size (4,2,1).
            return new BoundsInt(min, max - min);
        }

        /// <summary>The same bounds moved by the offset.</summary>
        public static BoundsInt Offset(this BoundsInt bounds, Vector3Int offset) => new BoundsInt(bounds.position + offset, bounds.size);

        /// <summary>The smallest rect holding both.</summary>
        public static Rect Expand(this Rect rect, Rect other) =>
            Rect.MinMaxRect(Mathf.Min(rect.xMin, other.xMin), Mathf.Min(rect.yMin, other.yMin),
                Mathf.Max(rect.xMax, other.xMax), Mathf.Max(rect.yMax, other.yMax));
    }
}
