// Stand-in for Localization's StringTable (UnityEngine.Localization.Tables): the texts of one table collection, key ->
// text. The host fills it (LocalizationSettings.StringDatabase.AddTable(name).AddEntry(key, text)).
using System.Collections.Generic;

namespace UnityEngine.Localization.Tables
{
    /// <summary>
    /// AddEntry registers the key in SharedData first, so a lookup by key and a lookup by id both
    /// meet at the same shared id. An entry here holds only its text, without the smart flag or
    /// metadata of the library's StringTableEntry.
    /// </summary>
    public class StringTable
    {
        private readonly Dictionary<long, StringTableEntry> _entries = new Dictionary<long, StringTableEntry>();

        internal StringTable(string tableCollectionName)
        {
            SharedData = new SharedTableData(tableCollectionName);
        }

        public SharedTableData SharedData { get; }

        /// <summary>Host: sets the text of a key (a smart string: {name} placeholders read the string's variables).</summary>
        public StringTableEntry AddEntry(string key, string localized)
        {
            var shared = SharedData.GetOrAddEntry(key);
            if (!_entries.TryGetValue(shared.Id, out var entry))
            {
                _entries[shared.Id] = entry = new StringTableEntry(shared);
            }
            entry.Value = localized;
            return entry;
        }

        public StringTableEntry GetEntry(string key)
        {
            var shared = SharedData.GetEntry(key);
            return shared != null ? GetEntry(shared.Id) : null;
        }

        public StringTableEntry GetEntry(long keyId) => _entries.TryGetValue(keyId, out var entry) ? entry : null;

        public StringTableEntry GetEntryFromReference(TableEntryReference entryReference)
        {
            switch (entryReference.ReferenceType)
            {
                case TableEntryReference.Type.Name:
                    return GetEntry(entryReference.Key);
                case TableEntryReference.Type.Id:
                    return GetEntry(entryReference.KeyId);
                default:
                    return null;
            }
        }
    }

    public class StringTableEntry
    {
        private readonly SharedTableData.SharedTableEntry _shared;

        internal StringTableEntry(SharedTableData.SharedTableEntry shared)
        {
            _shared = shared;
        }

        public string Value { get; set; }
    }
}
