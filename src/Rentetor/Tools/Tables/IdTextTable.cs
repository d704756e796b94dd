using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rentetor.Tools.Tables
{
    /// <summary>
    /// Text table keyed by string ids: the entry of an id is named by the id itself; an empty id has none.
    /// </summary>
    [CreateAssetMenu(fileName = "IdTextTable", menuName = "Rentetor/Tables/IdTextTable")]
    public class IdTextTable : TextTable<string>
    {
        public override bool TryGetItem(string key, out string item)
        {
            item = key;
            return !string.IsNullOrEmpty(key);
        }

        protected override bool TryGetKey(string input, out string key)
        {
            key = input;
            return !string.IsNullOrEmpty(input);
        }

        protected override IEnumerable<STextTableEntry> EditorEntriesToFill() => Enumerable.Empty<STextTableEntry>();
    }
}
