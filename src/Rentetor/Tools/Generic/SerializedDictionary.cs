using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Tools.Generic
{
    /// <summary>
    /// Dictionary that the engine can serialize: written as a list of Pair entries before serialization and rebuilt
    /// from that list after deserialization (a later entry with the same key wins).
    /// </summary>
    [Serializable]
    public class SerializedDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
    {
        [SerializeField] private List<Pair<TKey, TValue>> _entries = new List<Pair<TKey, TValue>>();

        public void OnBeforeSerialize()
        {
            _entries.Clear();
            foreach (var pair in this)
            {
                _entries.Add(new Pair<TKey, TValue> { Key = pair.Key, Value = pair.Value });
            }
        }

        public void OnAfterDeserialize()
        {
            Clear();
            foreach (var entry in _entries)
            {
                if (entry != null && entry.Key != null)
                {
                    this[entry.Key] = entry.Value;
                }
            }
        }
    }
}
