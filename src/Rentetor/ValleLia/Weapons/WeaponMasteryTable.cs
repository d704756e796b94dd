using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characters;
using UnityEngine;

namespace Rentetor.ValleLia.Weapons
{
    /// <summary>
    /// The weapon systems that need mastery: who may use them, by character or by ability. A system the table does
    /// not list may be used by anyone.
    /// </summary>
    [CreateAssetMenu(fileName = "WeaponMasteryTable", menuName = "ValleLia/Weapons/WeaponMasteryTable")]
    public class WeaponMasteryTable : RentetorScriptableObject
    {
        /// <summary>
        /// The characters and the abilities that master one system.
        /// </summary>
        [Serializable]
        public class Entry
        {
            [SerializeField] private WeaponSystem _system;
            [SerializeField] private List<CharacterSheet> _characters = new List<CharacterSheet>();
            [SerializeField] private List<Ability> _abilities = new List<Ability>();

            public WeaponSystem System => _system;
            public List<CharacterSheet> Characters => _characters;
            public List<Ability> Abilities => _abilities;
        }

        [SerializeField] private List<Entry> _entries = new List<Entry>();

        /// <summary>
        /// Whether a character with that sheet and those abilities may use the weapon.
        /// </summary>
        public bool CanUse(WeaponSheet weapon, CharacterSheet character, List<Ability> abilities)
        {
            bool listed = false;
            foreach (var entry in _entries)
            {
                if (entry.System != weapon.System)
                {
                    continue;
                }
                listed = true;
                if (entry.Characters.Contains(character) || abilities.ContainsAny(entry.Abilities))
                {
                    return true;
                }
            }
            return !listed;
        }
    }
}
