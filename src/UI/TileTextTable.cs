/*
 * Resolves localized text for a map tile in two steps. The tile's name is mapped to a family id
 * through a TileFamilyTable, and that id is then looked up in the inherited id text table. The
 * entries the editor fills are the distinct family names, so texts are written per family.
 * TileTextTableSource applies the same name-to-family step to string inputs.
 */
using Rentetor.ValleLia.Abilities.Descriptions;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.Tools;
using Rentetor.Tools.Extensions;
using Rentetor.Tools.Localization;
using Rentetor.Tools.Tables;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [CreateAssetMenu(fileName = "TileTextTable", menuName = "ValleLia/TacticMap/Props/TileTextTable")]
    public class TileTextTable : IdTextTable, IValueProvider<string, LocalizedStringHandler>
    {
        [SerializeField]
        private TileFamilyTable _familyTable;
        private IReadOnlyDictionary<string, string> FamilyDictionary => _familyTable.Safe();
        protected override IEnumerable<STextTableEntry> EditorEntriesToFill() => FamilyDictionary == null ? null : new HashSet<string>(FamilyDictionary.Values).Select(a => new TextTable<string>.STextTableEntry(a));

        public LocalizedStringHandler this[MsTile key] => TryGetValue(key, out var result) ? result : null;

        /// <summary>
        /// This checks only that the tile name has a family, not that the family has text.
        /// </summary>
        public bool ContainsKey(MsTile key) => FamilyDictionary?.ContainsKey(key.name) ?? false;
        public bool TryGetValue(MsTile input, out LocalizedStringHandler output)
        {
    
            string id = string.Empty;
            FamilyDictionary?.TryGetValue(input.name, out id);
            return base.TryGetValue(id, out output);
        }
    }

    [Serializable]
    public class TileTextTableSource : TableSource<string, LocalizedStringHandler, TileTextTable>
    {
        [SerializeField]
        private TileFamilyTable _familyTable;
        /// <summary>
        /// A name that is already a family name passes through unchanged, and it returns true only
        /// if that family is known.
        /// </summary>
        public override bool TryGetValue(string input, out string link)
        {
            if(_familyTable.TryGetValue(input, out link))
            {
                return true;
            }

            link = input;
            return _familyTable.ContainsFamily(link);
        }
    }
}
