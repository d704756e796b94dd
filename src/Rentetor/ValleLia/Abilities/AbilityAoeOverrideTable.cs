using System;
using Rentetor.Tools;
using Rentetor.ValleLia.Weapons;
using UnityEngine;

namespace Rentetor.ValleLia.Abilities
{
    /// <summary>
    /// The area of effect an ability gives the weapons of its owner instead of their own.
    /// </summary>
    [CreateAssetMenu(fileName = "AbilityAoeOverrideTable", menuName = "ValleLia/Abilities/AbilityAoeOverrideTable")]
    public class AbilityAoeOverrideTable : RentetorScriptableObject
    {
        [Serializable] private class AbilityAoe : Pair<Ability, AoEPatron> { }
        [Serializable] private class SerializedAbilityAoeDictionary : SerializedDictionary<Ability, AoEPatron, AbilityAoe> { }

        [SerializeField] private SerializedAbilityAoeDictionary _entries = new SerializedAbilityAoeDictionary();

        /// <summary>
        /// Sets aoe only when the ability has an override, and leaves it as it was otherwise.
        /// </summary>
        public bool TryGetAoe(Ability ability, ref AoEPatron aoe)
        {
            if (ability != null && _entries.TryGetValue(ability, out var patron))
            {
                aoe = patron;
                return true;
            }

            return false;
        }
    }
}
