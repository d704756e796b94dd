using System;
using System.Collections.Generic;

namespace Rentetor.Tools
{
    /// <summary>
    /// A list borrowed from the static pool: Pool hands one out (empty, or filled with the given items) and Free or
    /// Dispose gives it back emptied, typically through <c>using (PoolableList&lt;T&gt;.Pool(out var list))</c>.
    /// </summary>
    public sealed class PoolableList<T> : IPoolable, IDisposable
    {
        public List<T> List { get; } = new List<T>();

        public static PoolableList<T> Pool() => StaticPooler<PoolableList<T>>.Get();

        public static PoolableList<T> Pool(out List<T> list)
        {
            var pooled = Pool();
            list = pooled.List;
            return pooled;
        }

        public static PoolableList<T> Pool(IEnumerable<T> items)
        {
            var pooled = Pool();
            pooled.List.AddRange(items);
            return pooled;
        }

        public static PoolableList<T> Pool(IEnumerable<T> items, out List<T> list)
        {
            var pooled = Pool(items);
            list = pooled.List;
            return pooled;
        }

        public void Free() => StaticPooler.Free(this);

        public void Dispose() => Free();

        public void Prepare()
        {
        }

        public void ResetElement() => List.Clear();
    }
}
