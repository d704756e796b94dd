using System.Collections.Generic;

namespace Rentetor.Tools
{
    /// <summary>
    /// Pooled copies of collections (to iterate while the original changes) and the freeing of pooled elements.
    /// </summary>
    public static class PoolableExtensions
    {
        /// <summary>A pooled list holding a copy of the items.</summary>
        public static PoolableList<T> Pool<T>(this IEnumerable<T> items) => PoolableList<T>.Pool(items);

        public static PoolableList<T> Pool<T>(this IEnumerable<T> items, out List<T> copy) => PoolableList<T>.Pool(items, out copy);

        /// <summary>A pooled dictionary holding a copy of the entries.</summary>
        public static PoolableDictionary<TKey, TValue> PoolDictionary<TKey, TValue>(this IDictionary<TKey, TValue> dictionary,
            out Dictionary<TKey, TValue> copy)
        {
            var pooled = PoolableDictionary<TKey, TValue>.Pool(out copy);
            foreach (var pair in dictionary)
            {
                copy.Add(pair.Key, pair.Value);
            }
            return pooled;
        }

        /// <summary>A pooled list of count distinct elements drawn at random (all of them if there are fewer).</summary>
        public static PoolableList<T> PoolRandoms<T>(this List<T> list, int count, out List<T> picks)
        {
            var pooled = PoolableList<T>.Pool(out picks);
            list.FillRandoms(count, picks);
            return pooled;
        }

        /// <summary>PoolRandoms for callers that declared the picks variable beforehand.</summary>
        public static PoolableList<T> PoolRandoms<T>(this IList<T> list, int count, ref List<T> picks)
        {
            var pooled = PoolableList<T>.Pool(out picks);
            list.FillRandoms(count, picks);
            return pooled;
        }

        /// <summary>Gives the element back to the static pool of its type.</summary>
        public static void Free(this IPoolable element) => StaticPooler.Free(element);

        /// <summary>Gives every element back to its pool.</summary>
        public static void Free<T>(this IEnumerable<T> items) where T : class, IPoolable
        {
            foreach (var item in items)
            {
                StaticPooler.Free(item);
            }
        }

        /// <summary>Gives every element back to its pool and empties the collection.</summary>
        public static void FreeAndClear<T>(this ICollection<T> collection) where T : class, IPoolable
        {
            collection.Free();
            collection.Clear();
        }

        public static void FreeValuesAndClear<TKey, TValue>(this IDictionary<TKey, TValue> dictionary) where TValue : class, IPoolable
        {
            dictionary.Values.Free();
            dictionary.Clear();
        }

        public static void FreeKeysAndClear<TKey, TValue>(this IDictionary<TKey, TValue> dictionary) where TKey : class, IPoolable
        {
            dictionary.Keys.Free();
            dictionary.Clear();
        }
    }
}
