using System;
using System.Collections.Generic;

namespace Rentetor.Tools
{
    /// <summary>
    /// A dictionary borrowed from the static pool; Free or Dispose gives it back emptied. Pooled values stay the
    /// caller's to free.
    /// </summary>
    public sealed class PoolableDictionary<TKey, TValue> : IPoolable, IDisposable
    {
        public Dictionary<TKey, TValue> Dictionary { get; } = new Dictionary<TKey, TValue>();

        public static PoolableDictionary<TKey, TValue> Pool() => StaticPooler<PoolableDictionary<TKey, TValue>>.Get();

        public static PoolableDictionary<TKey, TValue> Pool(out Dictionary<TKey, TValue> dictionary)
        {
            var pooled = Pool();
            dictionary = pooled.Dictionary;
            return pooled;
        }

        public void Free() => StaticPooler.Free(this);

        public void Dispose() => Free();

        public void Prepare()
        {
        }

        public void ResetElement() => Dictionary.Clear();
    }
}
