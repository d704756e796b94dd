/*
 * Holds, per ability, a list of weapon systems and the modifiers granted while one of those
 * systems is used, serialized as ability/WeaponModifiers pairs. Lookups by ability and system hand
 * back the entry's modifiers field without pooling. The string overload finds the entry by the
 * ability's UniqueId instead. The overload without a system hands out a pooled list and pooled
 * modifiers that the caller must Free.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Rentetor.Tools;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Weapons;
using Rentetor.ValleLia.Characteristics;

namespace Rentetor.ValleLia.TacticMap.Weapons
{
	[CreateAssetMenu(fileName = "AbilityWeaponModifiersTable", menuName = "ValleLia/TacticMap/Weapons/AbilityWeaponModifiersTable")]
    public class AbilityWeaponModifiersTable : RentetorScriptableObject
    {
    	#region Subtypes
        [Serializable]
        private class WeaponModifiers
        {
            public List<WeaponSystem> validSystems;
            public Modifiers modifiers;
        }

        [Serializable]
        private class AbilityWeaponModifiers: Pair<Ability, WeaponModifiers>{}
        [Serializable]
        private class SerializedAbilityWeaponModifiersDictionary : SerializedDictionary<Ability, WeaponModifiers, AbilityWeaponModifiers>{}
		#endregion
		#region Fields
        [SerializeField] private SerializedAbilityWeaponModifiersDictionary _entries;
        #endregion
        #region Methods
        /// <summary>
        /// Uses the same test as the TryGetValue overload below and reports a miss as null: the
        /// entry must exist and its non-null system list must contain the system.
        /// </summary>
        public Modifiers GetModifiers(Ability ability, WeaponSystem equippedWeaponSystem)
        {
            if (_entries.TryGetValue(ability, out WeaponModifiers weaponModifiers))
            {
                if (weaponModifiers.validSystems != null && weaponModifiers.validSystems.Contains(equippedWeaponSystem))
                {
                    return weaponModifiers.modifiers;
                }
            }
            return null;
        }

        public bool TryGetValue(Ability ability, WeaponSystem equippedWeaponSystem, out Modifiers modifiers)
        {
            if (_entries.TryGetValue(ability, out WeaponModifiers weaponModifiers))
            {
                if (weaponModifiers.validSystems != null && weaponModifiers.validSystems.Contains(equippedWeaponSystem))
                {
                    modifiers = weaponModifiers.modifiers;
                    return true;
                }
            }

            modifiers = null;
            return false;
        }

        public bool TryGetValue(string abilityId, WeaponSystem equippedWeaponSystem, out Modifiers modifiers)
        {
            // Linear scan in dictionary enumeration order; the first entry whose ability UniqueId
            // equals abilityId and whose systems contain the given system wins.
            foreach(var pair in _entries)
            {
                if(pair.Key.UniqueId == abilityId && pair.Value.validSystems.Contains(equippedWeaponSystem))
                {
                    modifiers = pair.Value.modifiers;
                    return true;
                }
            }
            modifiers = null;
            return false;
        }

        public bool TryGetValue(Ability ability, out PoolableList<WeaponSystem> equippedWeaponSystem, out Modifiers modifiers)
        {
            if (_entries.TryGetValue(ability, out WeaponModifiers weaponModifiers))
            {
                // A non-null but empty system list still counts as a hit here and gives an empty
                // pooled list, while the system-based lookups never match it.
                if (weaponModifiers.validSystems != null)
                {
                    equippedWeaponSystem = PoolableList<WeaponSystem>.Pool();
                    // The list gets every valid system of the entry, not just one.
                    equippedWeaponSystem.List.AddRange(weaponModifiers.validSystems);
                    modifiers = weaponModifiers.modifiers.Pool();
                    return true;
                }
            }

            equippedWeaponSystem = null;
            modifiers = null;
            return false;
        }
        #endregion
    }
}
