/*
 * Turns entries of an AbilityWeaponModifiersTable into ability tooltip text and an ability type
 * tag. Both overrides ask the table for the ability's valid weapon systems and modifiers, which
 * come back pooled, and each frees them before returning true. An ability with no entry, or with a
 * null system list, yields false and a null output.
 */
using UnityEngine;
using Rentetor.Tools;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Abilities.Descriptions;
using Rentetor.ValleLia.Weapons.Descriptions;
using Rentetor.ValleLia.Weapons;
using Rentetor.ValleLia.Characteristics;


namespace Rentetor.ValleLia.TacticMap.Weapons
{
    [CreateAssetMenu(fileName = "AbilityWeaponModifiersDescriptor", menuName = "ValleLia/TacticMap/Weapons/AbilityWeaponModifiersDescriptor")]
    internal class AbilityWeaponModifiersDescriptor : AbilityDescriptor
    {
        [SerializeField] private AbilityWeaponModifiersTable _table;
        [SerializeField] private ModifiersDescriptor _modifiersDescriptor;

        [SerializeField] private WeaponSystemDescriptor _weaponSystemDescriptor;

        /// <summary>
        /// [WEAPONS] becomes the valid systems joined by _weaponsSeparator, and [MODS] becomes the
        /// modifiers description joined by _modsSeparator.
        /// </summary>
        [SerializeField, ContextualizedText]
        private string _format = "When the unit uses a [WEAPONS], they are awarded:\n- [MODS]";
        [SerializeField, TextArea]
        private string _weaponsSeparator = "or ";
        [SerializeField, TextArea]
        private string _modsSeparator = "\n- ";

        /// <summary>
        /// Used only for the type tag, which is the same for every ability found in the table.
        /// </summary>
        [SerializeField, ContextualizedText]
        private string _fullTypeFormat = "[Perk]";
        [SerializeField, ContextualizedText]
        private string _shortTypeFormat = "<link=\"Perk\">Pe</link>";

        public override bool TryGetDescription(Ability ability, out AbilityDescription description)
        {
            if (_table.TryGetValue(ability, out PoolableList<WeaponSystem> equippedWeaponSystem, out Modifiers modifiers))
            {
                string weaponsAsString = _weaponSystemDescriptor.Contextualize(equippedWeaponSystem.List, _weaponsSeparator);
                string modsAsString = _modifiersDescriptor.GetDescription(modifiers, _modsSeparator).Description;

                string descriptionAsString = _format.Replace("[WEAPONS]", weaponsAsString).Replace("[MODS]", modsAsString);
                description = new AbilityDescription(descriptionAsString);

                // Freed only after both strings are built, since the list and the modifiers are
                // read above.
                equippedWeaponSystem.Free();
                modifiers.Free();
                return true;
            }

            description = null;
            return false;
        }

        public override bool TryGetType(Ability ability, out AbilityType type)
        {
            if (_table.TryGetValue(ability, out PoolableList<WeaponSystem> equippedWeaponSystem, out Modifiers modifiers))
            {
                // Only membership in the table matters here; the looked-up weapons and modifiers
                // are freed unused.
                type = new AbilityType(_fullTypeFormat, _shortTypeFormat);

                equippedWeaponSystem.Free();
                modifiers.Free();
                return true;
            }

            type = null;
            return false;
        }
    }
}
