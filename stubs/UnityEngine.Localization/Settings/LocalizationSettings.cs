// Stand-in for Localization's settings (UnityEngine.Localization.Settings): the string database, which holds the
// string tables the host fills and formats their smart strings.
using System.Collections.Generic;
using UnityEngine.Localization.SmartFormat;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization.Settings
{
    public static class LocalizationSettings
    {
        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();
    }

    public class LocalizedStringDatabase
    {
        private readonly Dictionary<string, StringTable> _tables = new Dictionary<string, StringTable>();

        public SmartFormatter SmartFormatter { get; } = new SmartFormatter();

        /// <summary>Host: the table of a collection, created empty the first time.</summary>
        public StringTable AddTable(string tableCollectionName)
        {
            if (!_tables.TryGetValue(tableCollectionName, out var table))
            {
                _tables[tableCollectionName] = table = new StringTable(tableCollectionName);
            }
            return table;
        }

        /// <summary>The table of the collection; null when the host made none.</summary>
        public StringTable GetTable(TableReference tableReference) =>
            _tables.TryGetValue(tableReference.TableCollectionName, out var table) ? table : null;

        internal string GetLocalizedString(TableReference tableReference, TableEntryReference tableEntryReference, IList<object> arguments,
            IVariableGroup localVariables)
        {
            var table = GetTable(tableReference);
            var entry = table?.GetEntryFromReference(tableEntryReference);
            if (entry?.Value == null)
            {
                return tableEntryReference.ResolveKeyName(table?.SharedData) ?? "";
            }
            return SmartFormatter.Format(entry.Value, arguments, localVariables);
        }
    }
}
