// Stand-in for UnityEngine.Physics2D: queries against the enabled 2D colliders of the active objects, computed from
// their shapes (no physics simulation runs).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics2D
    {
        /// <summary>Every layer but "Ignore Raycast".</summary>
        public const int DefaultRaycastLayers = ~(1 << 2);

        /// <summary>
        /// The colliders the 3D ray passes through, each met where the ray crosses the collider's plane (z = its
        /// transform's z) within distance; results are filled nearest first and the count is returned. Hits beyond
        /// the length of results are dropped.
        /// </summary>
        public static int GetRayIntersectionNonAlloc(Ray ray, RaycastHit2D[] results, float distance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit2D>();
            foreach (var collider in Object.FindObjectsOfType<Collider2D>())
            {
                if (!collider.enabled || (layerMask & (1 << collider.gameObject.layer)) == 0 || ray.direction.z == 0f)
                {
                    continue;
                }
                var t = (collider.transform.position.z - ray.origin.z) / ray.direction.z;
                if (t < 0f || t > distance)
                {
                    continue;
                }
                var point = ray.GetPoint(t);
                if (collider.OverlapPoint(point))
                {
                    hits.Add(new RaycastHit2D(collider, point, t));
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            var count = Math.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, count);
            return count;
        }
    }
}
