/*
 * Stores localized narration lines per character sheet, plus a default pool, and picks one at
 * random for a narration context. GetText maps the speaker's sheet to its entry, or falls back to
 * the default entry when there is no speaker, sheet or entry. The Fill inspector button matches
 * each key of a shared localization table against a configurable pattern. It takes an optional
 * character prefix and index from the key and inserts a handler for the key into that character's
 * list at that index. ClearInvalidsEntries prunes handlers that report themselves invalid from
 * every list.
 */
namespace Rentetor.ValleLia.TacticMap.Narration
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using Rentetor.ValleLia.Characters;
    using Rentetor.ValleLia.Pathfinding;
    using Rentetor.Tools;
    using Rentetor.Tools.Localization;
    using Sirenix.OdinInspector;
    using UnityEngine;
    using UnityEngine.Localization.Tables;

    [CreateAssetMenu(fileName = "CharacterInstanceTextTable", menuName = "ValleLia/TacticMap/Narration/CharacterInstanceTextTable")]
    public class CharacterInstanceTextTable : RentetorScriptableObject
    {
        #region Editor

        /// <summary>
        /// Fill reads only the named groups "index" and "character" from this pattern. A group that
        /// did not match yields an empty value, which becomes index 0 or the default entry.
        /// </summary>
        [SerializeField] private string _regex = @"^<id>(_(?(?=\d)(?<index>[\d-[_]]+)|((?<character>[^_\n]+))?(_(?<index>\d+))?))?$";
        /// <summary>
        /// Used for speakers without a dedicated entry and for keys whose character part matches no
        /// sheet; Fill creates it when missing.
        /// </summary>
        [SerializeField] private CharacterTextEntry _default;
        [SerializeField] private CharacterTextTable _textTable;
        /// <summary>
        /// Fill reads keys from this table, and every handler it creates references this table.
        /// </summary>
        [SerializeField] private TableReference _table;
        /// <summary>
        /// Sheets searched in order; a sheet matches when its Prefix equals the captured character
        /// id, ignoring case.
        /// </summary>
        [SerializeField] private CharacterList _characters;
        #endregion

        #region Serialized class

        [System.Serializable]
        private class CharacterTextEntry
        {
            #region Methods

            /// <summary>
            /// Randomness is delegated to the context, so the choice depends on how it implements
            /// GetRandom.
            /// </summary>
            public LocalizedStringHandler GetText(CharacterNarrationContext context)
            {
                return context.GetRandom(this.texts);
            }
            #endregion

            #region Editor

            public List<LocalizedStringHandler> texts = new List<LocalizedStringHandler>();
            #endregion
        }
        [System.Serializable]
        private class CharacterTextPair : Pair<CharacterSheet, CharacterTextEntry> { }
        [System.Serializable]
        private class CharacterTextTable : SerializedDictionary<CharacterSheet, CharacterTextEntry, CharacterTextPair> { }
        #endregion

        #region Methods

        /// <summary>
        /// A null speaker yields a null sheet, which takes the default path just as an unmapped
        /// sheet does.
        /// </summary>
        internal LocalizedStringHandler GetText(CharacterNarrationContext context)
        {
            CharacterSheet sheet = context.speaker.Safe()?.Sheet;
            if (sheet.IsNull() || !this._textTable.TryGetValue(sheet, out CharacterTextEntry value))
            {
                return this._default.GetText(context);
            }

            return value.GetText(context);
        }

        /// <summary>
        /// Safe to rerun: keys already present are moved to their index rather than added again.
        /// </summary>
        [Button]
        private void Fill()
        {
            // If the table reference cannot resolve its shared data, nothing is changed.
            if (!this._table.TryGetSharedTable(out SharedTableData data))
            {
                return;
            }

            Regex regex = new Regex(this._regex);
            foreach (SharedTableData.SharedTableEntry entry in data.Entries)
            {
                string text = entry.Key;
                Match match = regex.Match(text);
                if (!match.Success) { continue; }

                // The index defaults to 0 when the group is empty or not an integer; a captured
                // "3" inserts at position 3.
                int index = 0;
                string indexValue = match.Groups["index"]?.Value;
                if (!indexValue.IsNullOrEmpty() && int.TryParse(indexValue, out int result))
                {
                    index = result;
                }

                string characterId = match.Groups["character"]?.Value;
                TableEntryReference reference = entry.GetReference();
                // Keys with no matching sheet go to the default pool, which covers keys with no
                // character part unless a sheet has a matching empty prefix.
                if (!this.TryGetCharacterSheet(characterId, out CharacterSheet sheet))
                {
                    if (this._default == null) { this._default = new CharacterTextEntry(); }
                    this.InsertEntry(this._default, index, this._table, reference);
                }
                else
                {
                    if (!this._textTable.TryGetValue(sheet, out CharacterTextEntry value))
                    {
                        // The first key seen for a sheet creates and stores its entry so that
                        // later keys append to it.
                        this._textTable[sheet] = value = new CharacterTextEntry();
                    }

                    this.InsertEntry(value, index, this._table, reference);
                }
            }
        }

        /// <summary>
        /// Scans from the end for a handler that already references this table entry. If it sits at
        /// the requested index, nothing changes; otherwise it is moved. For example, with [A,B,C]
        /// and B requested at 0, B is removed from 1 and inserted at 0, giving [B,A,C]. Only unseen
        /// entries get a new handler.
        /// </summary>
        private void InsertEntry(CharacterTextEntry texts, int index, TableReference table, TableEntryReference entry)
        {
            List<LocalizedStringHandler> list = texts.texts;
            for (int i = list.Count - 1; i >= 0; i--)
            {
                LocalizedStringHandler handler = list[i];
                if (handler.Match(table, entry))
                {
                    if (index == i) { return; }
                    list.RemoveAt(i);
                    list.SafeInsert(index, handler);
                    return;
                }
            }

            list.SafeInsert(index, new LocalizedStringHandler(table, entry));
        }

        /// <summary>
        /// Linear search that returns the first sheet in list order whose prefix matches; on a miss
        /// the out value is null.
        /// </summary>
        private bool TryGetCharacterSheet(string characterId, out CharacterSheet characterSheet)
        {
            foreach (CharacterSheet sheet in this._characters.GetValue)
            {
                if (this.MatchId(sheet, characterId))
                {
                    characterSheet = sheet;
                    return true;
                }
            }

            characterSheet = null;
            return false;
        }

        private bool MatchId(CharacterSheet characterSheet, string id)
        {
            // Passing true to string.Compare makes the match case-insensitive, so "Ana" and "ana"
            // select the same sheet.
            return string.Compare(characterSheet.Prefix, id, true) == 0;
        }

        private IEnumerable GetTables()
        {
            yield break;
        }

        /// <summary>
        /// Cleans the default entry and every per-sheet entry.
        /// </summary>
        [Button]
        private void ClearInvalidsEntries()
        {
            ClearInvalidsEntries(this._default);
            foreach (CharacterTextEntry value in this._textTable.Values)
            {
                ClearInvalidsEntries(value);
            }
        }

        private static void ClearInvalidsEntries(CharacterTextEntry text)
        {
            List<LocalizedStringHandler> list = text.texts;
            // Iterating backwards keeps RemoveAt from shifting items that have not been visited
            // yet.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (!list[i].IsValid()) { list.RemoveAt(i); }
            }
        }
        #endregion
    }
}
