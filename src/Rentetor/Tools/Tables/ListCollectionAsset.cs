using System;
using System.Collections.Generic;
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.Tools.Tables
{
    /// <summary>
    /// Asset listing every item of a kind (all statuses, ...), searchable by unique id.
    /// </summary>
    public class ListCollectionAsset<T> : RentetorScriptableObject where T : IUniqueId
    {
        [SerializeField] private List<T> _items = new List<T>();

        /// <summary>The first item whose unique id equals id under the given comparison.</summary>
        public bool TryGetMatchUniqueId(string id, out T item, StringComparison comparison = StringComparison.Ordinal)
        {
            foreach (var candidate in _items)
            {
                if (candidate != null && string.Equals(candidate.UniqueId, id, comparison))
                {
                    item = candidate;
                    return true;
                }
            }
            item = default;
            return false;
        }
    }
}
