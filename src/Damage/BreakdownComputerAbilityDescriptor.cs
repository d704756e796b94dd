/*
 * Builds display text for abilities that a BreakdownComputer maps to damage modifiers.
 * TryGetDescription fills the format's [MODIFIERS] placeholder with the modifiers text and [COVER]
 * with the formatted damage-reduction characteristic, and TryGetType labels the same abilities as
 * passive. Both methods return false, with a null or default output, for any ability the computer
 * has no modifiers for.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Abilities.Descriptions;
using Rentetor.ValleLia.Characteristics;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Damage {
    [CreateAssetMenu(fileName = "BreakdownComputerAbilityDescriptor", menuName = "ValleLia/TacticMap/Descriptions/BreakdownComputerAbilityDescriptor")]
    internal class BreakdownComputerAbilityDescriptor : AbilityDescriptor {
        [SerializeField, ContextualizedText] private string _format = "Target with [COVER]: [MODIFIERS]";
        [SerializeField] private BreakdownComputer _computer;
        [SerializeField] private SFormat _characteristicFormat = new SFormat(true, "Characteristic");
        [SerializeField] private Formatter _formatter;
        [SerializeField] private Characteristic _damageReduction;
        [SerializeField] private ModifiersDescriptor _modifiersDescriptor;
        [SerializeField, TextArea] private string _modifiersSeparator = " and ";

        [SerializeField, ContextualizedText] private string _fullTypeFormat = "[Passive]";
        [SerializeField, ContextualizedText] private string _shortTypeFormat = "<link=\"Passive\">Pa</link>";

        public override bool TryGetDescription(Ability ability, out AbilityDescription description) {
            if (_computer.TryGetAbilityModifiers(ability, out Modifiers modifiers)) {

                // _modifiersSeparator is passed as the separator the modifiers description uses
                // between modifiers.
                string modifiersDescription = _modifiersDescriptor.GetDescription(modifiers, _modifiersSeparator).Description;


                // Placeholders are replaced by plain string search, so a placeholder missing from
                // _format is simply not filled.
                string descr = _format.Replace("[MODIFIERS]", modifiersDescription)
                    .Replace("[COVER]", _formatter.Format(_damageReduction, _characteristicFormat));
                description = new AbilityDescription(descr);

                return true;
            }

            description = null;
            return false;
        }

        public override bool TryGetType(Ability ability, out AbilityType type) {
            // The modifiers output is not used here; only whether the computer recognises the
            // ability matters.
            if (_computer.TryGetAbilityModifiers(ability, out Modifiers modifiers)) {
                type = new AbilityType(_fullTypeFormat, _shortTypeFormat);
                return true;
            }
            type = default;
            return false;
        }
    }
}
