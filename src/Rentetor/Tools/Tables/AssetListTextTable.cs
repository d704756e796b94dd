using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rentetor.Tools.Tables
{
    /// <summary>
    /// Text table over a list of assets: the entry of an asset is named by the asset's name.
    /// </summary>
    public class AssetListTextTable<T> : TextTable<T> where T : Object
    {
        [SerializeField] private List<T> _assets = new List<T>();

        public override bool TryGetItem(string key, out T item)
        {
            item = _assets.FirstOrDefault(asset => asset != null && asset.name == key);
            return item != null;
        }

        protected override bool TryGetKey(T input, out string key)
        {
            key = input.name;
            return _assets.Contains(input);
        }

        protected override IEnumerable<STextTableEntry> EditorEntriesToFill() =>
            _assets.Where(asset => asset != null).Select(asset => new STextTableEntry(asset));
    }
}
