using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Values;

namespace Rentetor.Tools.Tables
{
    /// <summary>
    /// Text table over the items of a list value asset: the entry of an item is named by the item's name.
    /// </summary>
    public class ListValueTextTable<T, TList> : TextTable<T> where T : Object where TList : ListValue<T>
    {
        [SerializeField] private TList _list;

        private IEnumerable<T> Items => _list != null ? _list.GetValue.Where(item => item != null) : Enumerable.Empty<T>();

        public override bool TryGetItem(string key, out T item)
        {
            item = Items.FirstOrDefault(candidate => candidate.name == key);
            return item != null;
        }

        protected override bool TryGetKey(T input, out string key)
        {
            key = input.name;
            return _list != null && _list.Contains(input);
        }

        protected override IEnumerable<STextTableEntry> EditorEntriesToFill() => Items.Select(item => new STextTableEntry(item));
    }
}
