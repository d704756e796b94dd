/*
 * Keeps the dictionary's contents in _entries only for the engine's serializer: OnBeforeSerialize
 * rebuilds that list from the live entries, and OnAfterDeserialize clears the dictionary and
 * refills it from the list. In between, the dictionary holds the truth, and edits made to _entries
 * are overwritten at the next serialization.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Tools
{
    /// <summary>
    /// Dictionary that the engine can serialize: it is written as a list of TPair entries before serialization and
    /// rebuilt from that list after deserialization (a later entry with the same key wins).
    /// </summary>
    [Serializable]
    public class SerializedDictionary<TKey, TValue, TPair> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
        where TPair : Pair<TKey, TValue>, new()
    {
        /// <summary>
        /// The new() constraint lets OnBeforeSerialize create one TPair per key.
        /// </summary>
        [SerializeField] private List<TPair> _entries = new List<TPair>();

        public SerializedDictionary()
        {
        }

        public SerializedDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary)
        {
        }

        public SerializedDictionary(IEqualityComparer<TKey> comparer) : base(comparer)
        {
        }

        public SerializedDictionary(int capacity) : base(capacity)
        {
        }

        public SerializedDictionary(IEnumerable<ValueTuple<TKey, TValue>> enumerable) : this(enumerable, null)
        {
        }

        public SerializedDictionary(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer) : base(dictionary, comparer)
        {
        }

        public SerializedDictionary(int capacity, IEqualityComparer<TKey> comparer) : base(capacity, comparer)
        {
        }

        public SerializedDictionary(IEnumerable<ValueTuple<TKey, TValue>> enumerable, IEqualityComparer<TKey> comparer) : base(comparer)
        {
            foreach (var (key, value) in enumerable)
            {
                // The indexer rather than Add, so a repeated key overwrites instead of throwing:
                // (a, 1) then (a, 2) leaves a mapped to 2.
                this[key] = value;
            }
        }

        /// <summary>Every key whose value equals value.</summary>
        public IEnumerable<TKey> GetKeysWithValue(TValue value)
        {
            // Values are compared with TValue's default equality, not the key comparer, and every
            // entry is scanned.
            var comparer = EqualityComparer<TValue>.Default;
            foreach (var pair in this)
            {
                if (comparer.Equals(pair.Value, value))
                {
                    yield return pair.Key;
                }
            }
        }

        public void OnBeforeSerialize()
        {
            _entries.Clear();
            foreach (var pair in this)
            {
                _entries.Add(new TPair { Key = pair.Key, Value = pair.Value });
            }
        }

        public void OnAfterDeserialize()
        {
            Clear();
            foreach (var entry in _entries)
            {
                // Skips null entries and null keys, which the indexer would reject; a value-type
                // key always passes.
                if (entry != null && entry.Key != null)
                {
                    this[entry.Key] = entry.Value;
                }
            }
        }
    }
}
