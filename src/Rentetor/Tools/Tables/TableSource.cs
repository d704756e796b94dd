using System;
using UnityEngine;

namespace Rentetor.Tools.Tables
{
    /// <summary>
    /// Serialized source of table values for text links: it turns a link's text into the key of its table.
    /// </summary>
    [Serializable]
    public abstract class TableSource<TKey, TValue, TTable> where TTable : IValueProvider<TKey, TValue>
    {
        [SerializeField] protected TTable _table;

        /// <summary>The table key that the link's text names.</summary>
        public abstract bool TryGetValue(string input, out TKey link);
    }
}
