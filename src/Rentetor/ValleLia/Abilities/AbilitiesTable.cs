using System;
using System.Collections.Generic;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.Abilities
{
    /// <summary>
    /// Every ability, to find again by id the abilities a save names.
    /// </summary>
    [CreateAssetMenu(fileName = "AbilitiesTable", menuName = "ValleLia/Abilities/AbilitiesTable")]
    public class AbilitiesTable : RentetorScriptableObject
    {
        /// <summary>
        /// One ability of the table.
        /// </summary>
        [Serializable]
        public class Entry
        {
            [SerializeField] private Ability _ability;

            public Ability Ability => _ability;
        }

        [SerializeField] private List<Entry> _entries = new List<Entry>();

        /// <summary>
        /// The entry of the ability with the id, or null.
        /// </summary>
        public Entry GetAbility(string uniqueId)
        {
            foreach (var entry in _entries)
            {
                if (entry.Ability != null && entry.Ability.UniqueId == uniqueId)
                {
                    return entry;
                }
            }
            return null;
        }

        /// <summary>
        /// The ability with the id, or null.
        /// </summary>
        public Ability GetAbilityImmediate(string uniqueId) => GetAbility(uniqueId)?.Ability;

        /// <summary>
        /// The abilities of the ids that the table knows, in id order; unknown ids are skipped.
        /// Dispose the returned handle to give the list back.
        /// </summary>
        public PoolableList<Ability> PoolAbilities(string[] uniqueIds, out List<Ability> abilities)
        {
            var pooled = PoolableList<Ability>.Pool(out abilities);
            foreach (var uniqueId in uniqueIds)
            {
                var ability = GetAbilityImmediate(uniqueId);
                if (ability != null)
                {
                    abilities.Add(ability);
                }
            }
            return pooled;
        }
    }
}
