using System;
using Rentetor.Tools;
using Rentetor.ValleLia.Characteristics;
using UnityEngine;

namespace Rentetor.ValleLia.Abilities
{
    /// <summary>
    /// The modifiers a unit has for as long as it has an ability.
    /// </summary>
    [CreateAssetMenu(fileName = "AbilityModifiersTable", menuName = "ValleLia/Abilities/AbilityModifiersTable")]
    public class AbilityModifiersTable : RentetorScriptableObject
    {
        [Serializable] private class AbilityModifiers : Pair<Ability, ModifiersScopedCache> { }
        [Serializable] private class SerializedAbilityModifiersDictionary : SerializedDictionary<Ability, ModifiersScopedCache, AbilityModifiers> { }

        [SerializeField] private SerializedAbilityModifiersDictionary _entries = new SerializedAbilityModifiersDictionary();

        /// <summary>
        /// Hands out the table's own set, the same one each time, so it can be removed again.
        /// </summary>
        public bool TryGetValue(Ability ability, out ModifiersScopedCache modifiers)
        {
            if (ability == null)
            {
                modifiers = null;
                return false;
            }

            return _entries.TryGetValue(ability, out modifiers);
        }
    }
}
