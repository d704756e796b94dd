using System;
using UnityEngine;

namespace Rentetor.Tools
{
    /// <summary>
    /// Serialized key and value: one entry of a SerializedDictionary or of a table list.
    /// </summary>
    [Serializable]
    public class Pair<TKey, TValue>
    {
        [SerializeField] private TKey _key;
        [SerializeField] private TValue _value;

        public TKey Key
        {
            get => _key;
            set => _key = value;
        }

        public TValue Value
        {
            get => _value;
            set => _value = value;
        }
    }
}
