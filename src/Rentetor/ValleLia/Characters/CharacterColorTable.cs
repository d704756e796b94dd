using System.Collections.Generic;
using Rentetor.Tools.Generic;
using Rentetor.Tools.Tables;
using UnityEngine;

namespace Rentetor.ValleLia.Characters
{
    /// <summary>
    /// Colour per character sheet (e.g. the outline of the characters that do not take their party's colour).
    /// </summary>
    [CreateAssetMenu(fileName = "CharacterColorTable", menuName = "ValleLia/Characters/CharacterColorTable")]
    public class CharacterColorTable : ValueTable<CharacterSheet, Color>
    {
        [SerializeField] private SerializedDictionary<CharacterSheet, Color> _entries =
            new SerializedDictionary<CharacterSheet, Color>();

        protected override IDictionary<CharacterSheet, Color> Dictionary => _entries;
    }
}
