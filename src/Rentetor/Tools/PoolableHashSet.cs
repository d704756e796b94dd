/*
 * Each Pool overload leads to the parameterless one, which takes the wrapper from the static
 * pooler; the others hand out its Set and may fill it, and ResetElement empties that same set.
 */
using System;
using System.Collections.Generic;

namespace Rentetor.Tools
{
    /// <summary>
    /// A hash set borrowed from the static pool; Free or Dispose gives it back emptied.
    /// </summary>
    public sealed class PoolableHashSet<T> : IPoolable, IDisposable
    {
        public HashSet<T> Set { get; } = new HashSet<T>();

        public static PoolableHashSet<T> Pool() => StaticPooler<PoolableHashSet<T>>.Get();

        public static PoolableHashSet<T> Pool(out HashSet<T> set)
        {
            var pooled = Pool();
            set = pooled.Set;
            return pooled;
        }

        public static PoolableHashSet<T> Pool(IEnumerable<T> items, out HashSet<T> set)
        {
            var pooled = Pool(out set);
            // UnionWith drops duplicates: items 1, 1, 2 leave two elements in the set.
            set.UnionWith(items);
            return pooled;
        }

        public void Free() => StaticPooler.Free(this);

        public void Dispose() => Free();

        public void Prepare()
        {
        }

        public void ResetElement() => Set.Clear();
    }
}
