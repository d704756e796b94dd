/*
 * Records, per Ability, whether its attack requires damage to have been done, held in a serialized
 * dictionary on an asset. Lookups go by Ability reference through the dictionary or by UniqueId
 * through a linear scan, and FillKeys lists the abilities that have an entry.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.Tools;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "AbilityRequireDamageDoneTable", menuName = "ValleLia/TacticMap/Attack/AbilityRequireDamageDoneTable")]
    internal class AbilityRequireDamageDoneTable : RentetorScriptableObject
    {
        [System.Serializable] private class AbilityRequireDamage : Pair<Ability, bool> { }
        [System.Serializable] private class SerializedAbilityRequireDamageDoneDictionary : SerializedDictionary<Ability, bool, AbilityRequireDamage> { }

        [SerializeField] private SerializedAbilityRequireDamageDoneDictionary _entries;

        /// <summary>
        /// A missing ability yields false, which is the same result as an entry set to false; use
        /// TryGetValue to tell the two cases apart.
        /// </summary>
        public bool GetRequiresDamageDone(Ability ability)
        {
            if (_entries.TryGetValue(ability,out var requiresDamageDone))
                return requiresDamageDone;

            return false;
        }
        public bool TryGetValue(Ability ability, out bool requiresDamageDone)
        {
            return _entries.TryGetValue(ability, out requiresDamageDone);
        }
        public bool TryGetValue(string abilityId, out bool requiresDamageDone)
        {
            // Linear scan; the first key whose UniqueId matches abilityId is returned.
            foreach (var pair in _entries)
                if (pair.Key.UniqueId == abilityId)
                {
                    requiresDamageDone = pair.Value;
                    return true;
                }

            requiresDamageDone = false;
            return false;
        }

        /// <summary>
        /// Appends to the list without clearing it; a null list is ignored.
        /// </summary>
        public void FillKeys(List<Ability> toFill)
        {
            if (toFill != null)
                toFill.AddRange(_entries.Keys);
        }
    }
}
