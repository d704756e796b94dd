using System;
using System.Collections.Generic;

namespace Rentetor
{
    /// <summary>
    /// Null-tolerant helpers on lists and other collections: a null collection reads as empty.
    /// </summary>
    public static class ListExtensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            switch (items)
            {
                case null:
                    return true;
                case ICollection<T> collection:
                    return collection.Count == 0;
                case IReadOnlyCollection<T> collection:
                    return collection.Count == 0;
                default:
                    using (var enumerator = items.GetEnumerator())
                    {
                        return !enumerator.MoveNext();
                    }
            }
        }

        public static int SafeCount<T>(this ICollection<T> collection) => collection?.Count ?? 0;

        /// <summary>How many times the item is in the collection; 0 for a null collection.</summary>
        public static int SafeCount<T>(this ICollection<T> collection, T item)
        {
            if (collection == null)
            {
                return 0;
            }
            var comparer = EqualityComparer<T>.Default;
            var count = 0;
            foreach (var element in collection)
            {
                if (comparer.Equals(element, item))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>The element at the index, or the type's default when the list is null or the index out of it.</summary>
        public static T SafeGet<T>(this IList<T> list, int index) => SafeGetWithDefault(list, index);

        public static T SafeGetWithDefault<T>(this IList<T> list, int index, T defaultValue = default) =>
            list != null && index >= 0 && index < list.Count ? list[index] : defaultValue;

        public static bool TryGet<T>(this IList<T> list, int index, out T value)
        {
            if (list != null && index >= 0 && index < list.Count)
            {
                value = list[index];
                return true;
            }
            value = default;
            return false;
        }

        /// <summary>Adds the item unless it is null (a destroyed engine object counts as null).</summary>
        public static void AddNotNull<T>(this ICollection<T> collection, T item)
        {
            if (!IsNullItem(item))
            {
                collection.Add(item);
            }
        }

        /// <summary>Adds the item unless it is null or already there; returns whether it was added.</summary>
        public static bool AddNotNullNoDuplicate<T>(this ICollection<T> collection, T item)
        {
            if (IsNullItem(item) || collection.Contains(item))
            {
                return false;
            }
            collection.Add(item);
            return true;
        }

        public static void AddRangeNotNull<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            if (items == null)
            {
                return;
            }
            foreach (var item in items)
            {
                collection.AddNotNull(item);
            }
        }

        /// <summary>
        /// Makes the collection hold exactly the given items (in their order for a list), creating it when null;
        /// returns it. A null source empties it.
        /// </summary>
        public static TCollection Synchronize<TCollection, T>(this TCollection collection, IEnumerable<T> items)
            where TCollection : ICollection<T>, new()
        {
            if (collection == null)
            {
                collection = new TCollection();
            }
            if (ReferenceEquals(collection, items))
            {
                return collection;
            }
            collection.Clear();
            if (items != null)
            {
                foreach (var item in items)
                {
                    collection.Add(item);
                }
            }
            return collection;
        }

        /// <summary>
        /// Whether both hold the same items: in the same order for sequences, as the same set when the first is a set.
        /// Two nulls are identical; null and an empty collection are not.
        /// </summary>
        public static bool Identical<T>(this IEnumerable<T> items, IEnumerable<T> other)
        {
            if (ReferenceEquals(items, other))
            {
                return true;
            }
            if (items == null || other == null)
            {
                return false;
            }
            if (items is ISet<T> set)
            {
                return set.SetEquals(other);
            }
            var comparer = EqualityComparer<T>.Default;
            using (var first = items.GetEnumerator())
            using (var second = other.GetEnumerator())
            {
                while (true)
                {
                    var hasFirst = first.MoveNext();
                    if (hasFirst != second.MoveNext())
                    {
                        return false;
                    }
                    if (!hasFirst)
                    {
                        return true;
                    }
                    if (!comparer.Equals(first.Current, second.Current))
                    {
                        return false;
                    }
                }
            }
        }

        public static bool ContainsAny<T>(this IEnumerable<T> items, IEnumerable<T> candidates)
        {
            if (items == null || candidates == null)
            {
                return false;
            }
            var set = items as ICollection<T> ?? new HashSet<T>(items);
            foreach (var candidate in candidates)
            {
                if (set.Contains(candidate))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Same as ContainsAny: whether the two share at least one item.</summary>
        public static bool AnyIntersectionWith<T>(this IEnumerable<T> items, IEnumerable<T> others) => items.ContainsAny(others);

        /// <summary>AddNotNullNoDuplicate for engine objects, where a destroyed object counts as null.</summary>
        public static bool UnityAddNotNullNoDuplicate<T>(this ICollection<T> collection, T item) where T : UnityEngine.Object =>
            collection.AddNotNullNoDuplicate(item);

        /// <summary>Adds every item (a null range adds nothing).</summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            if (items == null)
            {
                return;
            }
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>Adds count items of the source from index start (fewer at its end); returns how many were added.</summary>
        public static int AddRange<T>(this List<T> list, IList<T> source, int start, int count)
        {
            var end = Math.Min(source.Count, start + count);
            for (var i = start; i < end; i++)
            {
                list.Add(source[i]);
            }
            return Math.Max(0, end - start);
        }

        /// <summary>Sets every entry of the range in the dictionary, replacing the value of a key already there.</summary>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<KeyValuePair<TKey, TValue>> entries)
        {
            if (entries == null)
            {
                return;
            }
            foreach (var entry in entries)
            {
                dictionary[entry.Key] = entry.Value;
            }
        }

        /// <summary>The last item; default for an empty list (callers test the result against null).</summary>
        public static T Last<T>(this IList<T> list) => list.Count > 0 ? list[list.Count - 1] : default;

        public static void RemoveLast<T>(this IList<T> list) => list.RemoveAt(list.Count - 1);

        public static T RemoveAndGetLast<T>(this IList<T> list) => list.RemoveAtAndGet(list.Count - 1);

        public static T RemoveAtAndGet<T>(this IList<T> list, int index)
        {
            var item = list[index];
            list.RemoveAt(index);
            return item;
        }

        /// <summary>Adds count distinct elements of the list, drawn at random, to picks (all of them if there are fewer).</summary>
        public static void FillRandoms<T>(this IList<T> list, int count, ICollection<T> picks)
        {
            var indices = new List<int>(list.Count);
            for (var i = 0; i < list.Count; i++)
            {
                indices.Add(i);
            }
            for (var i = 0; i < count && indices.Count > 0; i++)
            {
                var drawn = UnityEngine.Random.Range(0, indices.Count);
                picks.Add(list[indices[drawn]]);
                indices.RemoveAt(drawn);
            }
        }

        private static bool IsNullItem<T>(T item) =>
            item == null || item is UnityEngine.Object unityObject && unityObject == null;
    }
}
