// Stand-in for Localization's SharedTableData (UnityEngine.Localization.Tables): the keys of a table collection, each
// with its id.
using System;
using System.Collections.Generic;

namespace UnityEngine.Localization.Tables
{
    public class SharedTableData
    {
        private readonly List<SharedTableEntry> _entries = new List<SharedTableEntry>();

        internal SharedTableData(string tableCollectionName)
        {
            TableCollectionName = tableCollectionName;
        }

        public string TableCollectionName { get; }

        public List<SharedTableEntry> Entries => _entries;

        public SharedTableEntry GetEntry(string key) => _entries.Find(e => e.Key == key);

        public SharedTableEntry GetEntry(long id) => _entries.Find(e => e.Id == id);

        public string GetKey(long id) => GetEntry(id)?.Key;

        /// <summary>The entry for the key, added with the next id when it is new.</summary>
        internal SharedTableEntry GetOrAddEntry(string key)
        {
            var entry = GetEntry(key);
            if (entry == null)
            {
                entry = new SharedTableEntry { Id = _entries.Count + 1, Key = key };
                _entries.Add(entry);
            }
            return entry;
        }

        [Serializable]
        public class SharedTableEntry
        {
            public long Id;
            public string Key;

            public override string ToString() => $"{Id} - {Key}";
        }
    }
}
