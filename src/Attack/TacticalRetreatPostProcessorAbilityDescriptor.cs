/*
 * Builds the tooltip text and type label for abilities that the TacticalRetreatPostProcessor
 * grants a movement bonus to. Both methods first ask the post-processor for the ability's bonus,
 * so an ability without one gets neither a description nor a type. The description fills a
 * template with the required weapon systems, the formatted movement-point characteristic and the
 * bonus amount.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Abilities.Descriptions;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Weapons.Descriptions;
using Rentetor.Tools;
using Sirenix.OdinInspector;
using UnityEngine;


namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "TacticalRetreatPostProcessorAbilityDescriptor",
        menuName = "ValleLia/TacticMap/Descriptions/TacticalRetreatPostProcessorAbilityDescriptor")]
    class TacticalRetreatPostProcessorAbilityDescriptor: AbilityDescriptor
    {
        /// <summary>
        /// TryGetDescription swaps out [WEAPONS], [CHARACTERISTIC] and [BONUS]; Replace changes
        /// every occurrence, so a placeholder may appear more than once.
        /// </summary>
        [SerializeField][ContextualizedText]string _format = "Required Weapons:\n- [WEAPONS]\n[CHARACTERISTIC]: +[BONUS]";
        [SerializeField] SFormat _characteristicFormat = new SFormat(true, "Characteristic");
        /// <summary>
        /// Goes between weapon systems; it matches the template's leading "\n- ", so each weapon
        /// becomes its own bullet line.
        /// </summary>
        [SerializeField,TextArea]string _weaponSystemSeparator = "\n- ";
        [SerializeField] Characteristic _movementPoint;
        [SerializeField] WeaponSystemDescriptor _weaponSystemDescriptor;

        [SerializeField] TacticalRetreatPostProcessor _postProcessor;
        [SerializeField] Formatter _formatter;

        [SerializeField,ContextualizedText] string _fullTypeFormat = "[Passive]";
        [SerializeField,ContextualizedText] string _shortTypeFormat = "<link=\"Passive\">Pa</link>";

        public override bool TryGetDescription(Ability ability, out AbilityDescription description){
            if (_postProcessor.TryGetAbilityBonus(ability, out var bonus))
            {
                var weapons = bonus.WeaponSystems;
                string weaponsText = _weaponSystemDescriptor.Contextualize(weapons, _weaponSystemSeparator);
                string descriptionText = _format
                    .Replace("[WEAPONS]", weaponsText)
                    .Replace("[CHARACTERISTIC]", _formatter.Format(_movementPoint, _characteristicFormat))
                    .Replace("[BONUS]", bonus.BonusMovementPoints.ToCulture());
                description = new AbilityDescription(descriptionText);
                return true;

            }
            description = null;
            return false;
        }

        public override bool TryGetType(Ability ability, out AbilityType type)
        {
            if (_postProcessor.TryGetAbilityBonus(ability, out var bonus))
            {
                // The bonus value is unused here; every qualifying ability gets the same passive
                // label.
                type = new AbilityType(_fullTypeFormat, _shortTypeFormat);
                return true;
            }
            type = null;
            return false;
        }
    }
}
