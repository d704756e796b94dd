using System;
using System.Collections.Generic;
using System.Text;
using Random = UnityEngine.Random;

namespace Rentetor.Tools
{
    /// <summary>
    /// List helpers of the tools: random picks (through the engine's seeded random), set-like edits and text output.
    /// </summary>
    public static class ListExtensions
    {
        /// <summary>A random element, or the type's default for an empty list.</summary>
        public static T Random<T>(this IList<T> list) =>
            list.Count == 0 ? default : list[UnityEngine.Random.Range(0, list.Count)];

        /// <summary>A random element, each drawn with a probability proportional to its weight (0 or less never).</summary>
        public static T Random<T>(this IList<T> list, Func<T, float> weight)
        {
            var total = 0f;
            foreach (var item in list)
            {
                total += Math.Max(0f, weight(item));
            }
            if (total <= 0f)
            {
                return default;
            }
            var drawn = UnityEngine.Random.Range(0f, total);
            foreach (var item in list)
            {
                var itemWeight = Math.Max(0f, weight(item));
                if (itemWeight <= 0f)
                {
                    continue;
                }
                if (drawn < itemWeight)
                {
                    return item;
                }
                drawn -= itemWeight;
            }
            return list[list.Count - 1];
        }

        /// <summary>
        /// Draws one of the items with a probability proportional to its weight (missing, 0 or less: never drawn);
        /// sets the item and its index and returns true, or returns false when no item can be drawn.
        /// </summary>
        public static bool TryRandomDictionary<T>(this IList<T> items, IDictionary<T, int> weights, ref T picked, ref int index)
        {
            var total = 0;
            foreach (var item in items)
            {
                total += weights.TryGetValue(item, out var weight) && weight > 0 ? weight : 0;
            }
            if (total <= 0)
            {
                return false;
            }
            var drawn = UnityEngine.Random.Range(0, total);
            for (var i = 0; i < items.Count; i++)
            {
                var weight = weights.TryGetValue(items[i], out var w) && w > 0 ? w : 0;
                if (drawn < weight)
                {
                    picked = items[i];
                    index = i;
                    return true;
                }
                drawn -= weight;
            }
            return false;
        }

        /// <summary>Removes a random element and returns it.</summary>
        public static T PopRandom<T>(this IList<T> list)
        {
            var index = UnityEngine.Random.Range(0, list.Count);
            var item = list[index];
            list.RemoveAt(index);
            return item;
        }

        /// <summary>Puts the elements in a random order (Fisher-Yates).</summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            for (var i = list.Count - 1; i > 0; i--)
            {
                var j = UnityEngine.Random.Range(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        public static bool TryFind<T>(this List<T> list, Predicate<T> match, out T found)
        {
            foreach (var item in list)
            {
                if (match(item))
                {
                    found = item;
                    return true;
                }
            }
            found = default;
            return false;
        }

        /// <summary>TryFind for callers that keep their variable when nothing matches.</summary>
        public static bool TryFind<T>(this IList<T> list, Predicate<T> match, ref T found)
        {
            foreach (var item in list)
            {
                if (match(item))
                {
                    found = item;
                    return true;
                }
            }
            return false;
        }

        public static bool TryRemove<T>(this ICollection<T> collection, T item) => collection.Remove(item);

        public static void RemoveRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Remove(item);
            }
        }

        /// <summary>Keeps only the elements from index start to index end, both included.</summary>
        public static void RemoveOutstideRange<T>(this List<T> list, int start, int end)
        {
            if (end + 1 < list.Count)
            {
                list.RemoveRange(end + 1, list.Count - end - 1);
            }
            if (start > 0)
            {
                list.RemoveRange(0, Math.Min(start, list.Count));
            }
        }

        /// <summary>Keeps only the elements that are also in the other collection.</summary>
        public static void IntersectWith<T>(this List<T> list, IEnumerable<T> other)
        {
            var kept = new HashSet<T>(other);
            list.RemoveAll(item => !kept.Contains(item));
        }

        /// <summary>Removes the item when present, adds it otherwise.</summary>
        public static void Toggle<T>(this ICollection<T> collection, T item)
        {
            if (!collection.Remove(item))
            {
                collection.Add(item);
            }
        }

        /// <summary>Inserts at the index, clamped into the list (a too large index appends).</summary>
        public static void SafeInsert<T>(this IList<T> list, int index, T item) =>
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), item);

        /// <summary>Adds the elements that are of type TTarget.</summary>
        public static void FillCast<T, TTarget>(this IEnumerable<T> items, ICollection<TTarget> targets)
        {
            foreach (var item in items)
            {
                if (item is TTarget target)
                {
                    targets.Add(target);
                }
            }
        }

        /// <summary>The elements as text, joined by the separator; selector picks each element's text.</summary>
        public static string ConcatToString<T>(this IEnumerable<T> items, string separator = ", ", Func<T, string> selector = null)
        {
            if (items == null)
            {
                return string.Empty;
            }
            var builder = new StringBuilder();
            foreach (var item in items)
            {
                if (builder.Length > 0)
                {
                    builder.Append(separator);
                }
                builder.Append(selector != null ? selector(item) : item?.ToString());
            }
            return builder.ToString();
        }

        /// <summary>The elements as text, joined by the separator (string.Join as an extension).</summary>
        public static string Join<T>(this IEnumerable<T> items, string separator) => string.Join(separator, items);
    }
}
