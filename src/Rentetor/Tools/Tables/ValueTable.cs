using System.Collections.Generic;

namespace Rentetor.Tools.Tables
{
    /// <summary>
    /// Asset table from keys to values over a dictionary that the derived table serializes. A key missing from the
    /// dictionary goes to TryGetFallBack, which finds nothing unless a derived table says otherwise.
    /// </summary>
    public abstract class ValueTable<TKey, TValue> : RentetorScriptableObject, IValueProvider<TKey, TValue>
    {
        protected abstract IDictionary<TKey, TValue> Dictionary { get; }

        public bool TryGetValue(TKey key, out TValue value)
        {
            if (key == null)
            {
                value = default;
                return false;
            }
            return TryGetValueNoFallback(key, out value) || TryGetFallBack(key, out value);
        }

        public bool TryGetValueNoFallback(TKey key, out TValue value)
        {
            value = default;
            return key != null && Dictionary != null && Dictionary.TryGetValue(key, out value);
        }

        public TValue GetValueOrDefault(TKey key) => TryGetValue(key, out var value) ? value : default;

        protected virtual bool TryGetFallBack(TKey key, out TValue value)
        {
            value = default;
            return false;
        }
    }
}
