using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Tools
{
    /// <summary>Random draws through the engine's seeded random.</summary>
    public static class RandomHelper
    {
        /// <summary>A random int from range.x to range.y, range.y excluded unless maxInclusive.</summary>
        public static int RandomRange(Vector2Int range, bool maxInclusive = false) =>
            Random.Range(range.x, maxInclusive ? range.y + 1 : range.y);

        /// <summary>A random roll succeeding with the value as percent chance: 100 or more always, 0 or less never.</summary>
        public static bool Roll100(this int percent) => Random.Range(0, 100) < percent;

        /// <summary>
        /// Draws count values into picks from a pool holding availableCounts[value] copies of each value, without
        /// putting them back (so a value is drawn at most as often as it is available). Once the pool is empty, the
        /// remaining picks are drawn evenly among all the values.
        /// </summary>
        public static void PickFromAvailablePool(Dictionary<int, int> availableCounts, int count, List<int> picks)
        {
            var pool = new List<int>();
            foreach (var pair in availableCounts)
            {
                for (var i = 0; i < pair.Value; i++)
                {
                    pool.Add(pair.Key);
                }
            }
            var values = new List<int>(availableCounts.Keys);
            for (var i = 0; i < count; i++)
            {
                if (pool.Count > 0)
                {
                    var index = Random.Range(0, pool.Count);
                    picks.Add(pool[index]);
                    pool.RemoveAt(index);
                }
                else if (values.Count > 0)
                {
                    picks.Add(values[Random.Range(0, values.Count)]);
                }
            }
        }
    }
}
