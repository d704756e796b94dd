using System;
using Rentetor.Tools.Localization;
using Rentetor.Tools.Tables;

namespace Rentetor.Tools
{
    /// <summary>
    /// Source of a text table for text links: a link names an item of the table by its entry name.
    /// </summary>
    [Serializable]
    public class TextTableSource<T, TTable> : TableSource<T, LocalizedStringHandler, TTable> where TTable : TextTable<T>
    {
        public override bool TryGetValue(string input, out T link)
        {
            link = default;
            return _table != null && _table.TryGetItem(input, out link);
        }
    }
}
