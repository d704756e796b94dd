/*
 * Maps abilities to hit modifiers, serialized as ability/SHitModifiers pairs. Lookup goes by
 * Ability key or, for a string, by scanning for the first entry whose ability UniqueId matches; a
 * miss returns false.
 */
using UnityEngine;
using System;
using Rentetor.Tools;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;

namespace Rentetor.ValleLia.TacticMap.Weapons
{
	[CreateAssetMenu(fileName = "HitModifiersTable", menuName = "ValleLia/TacticMap/Weapons/HitModifiersTable")]
	internal class HitModifiersTable : RentetorScriptableObject
	{
        #region Subtypes
        [Serializable]
        internal struct SHitModifiers
        {
            public Modifiers modifiers;
        }
        
        [Serializable]
        private class AbilityModifiers : Pair<Ability, SHitModifiers>{}
        [Serializable]
        private class SerializedAbilityModifiersDictionary : SerializedDictionary<Ability, SHitModifiers, AbilityModifiers>{}
		#endregion
		#region Fields
        [SerializeField] private SerializedAbilityModifiersDictionary _entries;
		#endregion
		#region Methods
        /// <summary>
        /// Direct dictionary lookup keyed by the Ability object.
        /// </summary>
        internal bool TryGetValue(Ability ability, out SHitModifiers hitModifiers)
        {
            return _entries.TryGetValue(ability, out hitModifiers);
        }

        internal bool TryGetValue(string abilityId, out SHitModifiers modifiers)
        {
            // Linear scan in the dictionary's enumeration order, so a duplicate UniqueId resolves
            // to whichever entry comes first.
            foreach(var pair in _entries)
            {
                if(pair.Key.UniqueId == abilityId)
                {
                    modifiers = pair.Value;
                    return true;
                }
            }
            modifiers = default(SHitModifiers);
            return false;
        }
        #endregion
    }
}
