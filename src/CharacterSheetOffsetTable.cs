/*
 * A ScriptableObject asset mapping character sheets to a Vector3 offset. A null sheet returns
 * false with a zero offset, and any other sheet uses the serialized dictionary lookup.
 */
using System;
using Rentetor.ValleLia.Characters;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "CharacterSheetOffsetTable", menuName = "ValleLia/TacticMap/Characters/CharacterSheetOffsetTable")]
    public class CharacterSheetOffsetTable : RentetorScriptableObject
    {
        [SerializeField] private CharacterOffsetDictionary _table;

        public bool TryGetOffset(CharacterSheet sheet, out Vector3 offset)
        {
            if (sheet.IsNull())
            {
                offset = default;
                return false;
            }

            return _table.TryGetValue(sheet, out offset);
        }

        /// <summary>
        /// Concrete pair and dictionary subclasses give the generic types a non-generic form that
        /// Unity can serialize.
        /// </summary>
        [Serializable] private class CharacterOffsetPair : Pair<CharacterSheet, Vector3> { }
        [Serializable] private class CharacterOffsetDictionary : SerializedDictionary<CharacterSheet, Vector3, CharacterOffsetPair> { }
    }
}
