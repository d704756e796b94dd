using System.Collections.Generic;

namespace Rentetor
{
    /// <summary>
    /// Asset holding a map filled at run time (nothing of it is serialized), shared by the components that point at
    /// the same asset.
    /// </summary>
    public class RuntimeTable<TKey, TValue> : RentetorScriptableObject
    {
        private readonly Dictionary<TKey, TValue> _entries = new Dictionary<TKey, TValue>();

        public TValue this[TKey key]
        {
            get => _entries[key];
            set => _entries[key] = value;
        }

        public bool TryGetValue(TKey key, out TValue value) => _entries.TryGetValue(key, out value);

        public bool Remove(TKey key) => _entries.Remove(key);
    }
}
