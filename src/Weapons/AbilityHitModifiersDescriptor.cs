/*
 * Describes abilities that grant modifiers each time the unit is hit. It finds the ability's entry
 * in a hit-modifiers table, renders its modifiers as text, and inserts them into a format string.
 * It also returns a fixed type label for any ability found in the table.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Abilities.Descriptions;
using Rentetor.ValleLia.Characteristics;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Weapons
{
    [CreateAssetMenu(fileName = "AbilityHitModifiersDescriptor", menuName = "ValleLia/TacticMap/Weapons/AbilityHitModifiersDescriptor")]
    internal class AbilityHitModifiersDescriptor : AbilityDescriptor
    {
        [SerializeField, ContextualizedText]
        private string _format = "Each time the unit is hit, they are awarded:\n- [MODS]";
        
        [SerializeField, TextArea]
        private string _modsSeparator = "\n- ";
        
        [SerializeField, ContextualizedText] 
        private string _fullTypeFormat = "[Perk]";
        
        [SerializeField, ContextualizedText]
        private string _shortTypeFormat = "<link=\"Perk\">Pe</link>";
        
        [SerializeField]
        private HitModifiersTable _table;

        [SerializeField]
        private ModifiersDescriptor _modifiersDescriptor;

        #region ABILITYDESCRIPTOR API

        public override bool TryGetDescription(Ability ability, out AbilityDescription description)
        {
            // Abilities missing from the table produce no description, letting other descriptors
            // handle them.
            if (_table.TryGetValue(ability, out HitModifiersTable.SHitModifiers hitModifiers))
            {
                string modifiersSentence = _modifiersDescriptor.GetDescription(hitModifiers.modifiers, _modsSeparator).Description;
                string sentence = _format.Replace("[MODS]", modifiersSentence);
                    
                description = new AbilityDescription(sentence);
                return true;
            }

            description = null;
            return false;
        }

        public override bool TryGetType(Ability ability, out AbilityType type)
        {
            // Only membership in the table matters here; the same full and short labels are
            // returned for every matching ability.
            if (_table.TryGetValue(ability, out HitModifiersTable.SHitModifiers hitModifiers))
            {
                type = new AbilityType(_fullTypeFormat, _shortTypeFormat);
                return true;
            }

            type = null;
            return false;
        }
        #endregion
    }
}
