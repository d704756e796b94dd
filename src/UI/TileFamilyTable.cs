/*
 * Maps tile names to family names, but stores the data the other way round: each serialized entry
 * is a family with its list of tile names. The tile-to-family dictionary is built lazily on first
 * read by inverting those entries. It is dropped after deserialization so that the next read
 * rebuilds it from fresh data. The read-only dictionary members and TryGetValue use the inverted
 * map, while the public Keys and ContainsFamily work on family names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.TacticMap.UI;
using Rentetor.Tools;
using Rentetor.Tools.Localization;
using Rentetor.Tools.Tables;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [Serializable, CreateAssetMenu(fileName = "TileFamilyTable", menuName = "ValleLia/TacticMap/Props/TileFamilyTable")]
    public class TileFamilyTable : RentetorScriptableObject, IReadOnlyDictionary<string, string>, IValueProvider<string, string>, ISerializationCallbackReceiver
    {
        [Serializable]
        private class TileNameFamilyDictionary : SerializedDictionary<string, List<string>, TileNameFamilyEntry> { }
        [Serializable]
        private class TileNameFamilyEntry : Pair<string, List<string>>
        {

        }

        [SerializeField, HideInInspector]
        private TileNameFamilyDictionary _familyByTileNames;
        private Dictionary<string, string> _families;

        private Dictionary<string, string> Families
        {
            get
            {
                if (_families != null) return _families;
                // 512 is only the starting capacity; the dictionary grows past it.
                _families = new(512);

                foreach (var pair in _familyByTileNames)
                {
                    var fam = pair.Key;
                    // A tile listed under several families maps to the last one visited, since the
                    // indexer overwrites instead of throwing.
                    foreach (var t in pair.Value)
                        _families[t] = fam;
                }
                return _families;
            }
        }

        public string this[string key] => Families[key];

        public bool ContainsKey(string key) => Families.ContainsKey(key);

        public int Count => Families.Count;

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => Families.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => Families.GetEnumerator();

        public bool TryGetValue(string input, out string output)
        {
            // Null or empty names return false without a lookup, since Dictionary throws on a null
            // key.
            if (string.IsNullOrEmpty(input))
            {
                output = null;
                return false;
            }
            return Families.TryGetValue(input, out output);
        }

        public bool ContainsFamily(string familyName) => _familyByTileNames.ContainsKey(familyName);
        public IEnumerable<string> Keys => _familyByTileNames.Keys;

        IEnumerable<string> IReadOnlyDictionary<string, string>.Keys => Families.Keys;

        IEnumerable<string> IReadOnlyDictionary<string, string>.Values => Families.Values;

        IEnumerator<KeyValuePair<string, string>> IEnumerable<KeyValuePair<string, string>>.GetEnumerator() => Families.GetEnumerator();

        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
            _families = null;
        }
    }
}
