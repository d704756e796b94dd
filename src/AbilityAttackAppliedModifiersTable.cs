/*
 * Maps each Ability to the LimitedModifier its attack applies, held in a serialized dictionary on
 * an asset. Lookups go either by Ability reference through the dictionary or by the ability's
 * UniqueId through a linear scan, and FillKeys lists the abilities that have an entry.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.Tools;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "AbilityAttackAppliedModifiersTable", menuName = "ValleLia/TacticMap/Attack/AbilityAttackAppliedModifiersTable")]
    internal class AbilityAttackAppliedModifiersTable : RentetorScriptableObject
    {
        [System.Serializable] private class AbilityLimitedModifiers : Pair<Ability, LimitedModifier> { }
        [System.Serializable] private class SerializedAbilityLimitedModifiersDictionary : SerializedDictionary<Ability, LimitedModifier, AbilityLimitedModifiers> { }

        [SerializeField] private SerializedAbilityLimitedModifiersDictionary _entries;

        /// <summary>
        /// Returns null when the ability has no entry, so callers must null-check the result or use
        /// TryGetValue instead.
        /// </summary>
        public LimitedModifier GetModifiers(Ability ability)
        {
            if (_entries.TryGetValue(ability, out var modifier))
                return modifier;

            return null;
        }
        public bool TryGetValue(Ability ability, out LimitedModifier modifiers)
        {
            return _entries.TryGetValue(ability, out modifiers);
        }
        public bool TryGetValue(string abilityId, out LimitedModifier modifiers)
        {
            // Linear scan over every entry; the first key whose UniqueId equals abilityId wins.
            foreach (var pair in _entries)
                if (pair.Key.UniqueId == abilityId)
                {
                    modifiers = pair.Value;
                    return true;
                }

            modifiers = null;
            return false;
        }
        /// <summary>
        /// Appends to the list without clearing it first; a null list is ignored.
        /// </summary>
        public void FillKeys(List<Ability> toFill)
        {
            if (toFill != null)
                toFill.AddRange(_entries.Keys);
        }
    }
}
