/*
 * Builds the tooltip for a weapon instance held in a unit's context. TryGetValue adds items in
 * order: the weapon name as title, a separator, the formatted weapon system as subtitle, a weapon
 * preview, the damage and hits-per-attack line, and the cooldown line. When the weapon's sheet has
 * abilities, a separator and their joined descriptions follow.
 */
using Rentetor.Tools;
using Rentetor.ValleLia.Weapons;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Abilities.Descriptions;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap.Weapons.UI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Weapons
{
    [CreateAssetMenu(fileName = "WeaponInstanceDescriptor", menuName = "ValleLia/TacticMap/Weapons/WeaponInstanceDescriptor")]
    internal class WeaponInstanceDescriptor : ContextualizableDescriptor<WeaponInstanceContext>
    {
        [SerializeField]
        protected SFormat _weaponSystemFormat;

        [SerializeField, ContextualizedText]
        private string _textFormat = "[NAME]: [SYSTEM]\n[CHARACTERISTICS]\n[COOLDOWN]";
        [SerializeField]
        private Characteristic _damage;
        [SerializeField, TextArea]
        private string _characteristicSeparator = "\n";
        [SerializeField]
        private Characteristic _hitsPerAttack;
        [SerializeField, TextArea]
        private string _abilitySeparator = "\n";

        [SerializeField]
        private CharacteristicDescriptor _characteristicDescriptor;
        [SerializeField]
        private AbilityDescriptionsTable _abilitiesDescriptor;

        protected override bool TryGetValue(WeaponInstanceContext contextualizable, out Description<WeaponInstanceContext> description)
        {
            string weaponName = contextualizable.DisplayName;
            string weaponSystem = _formatter.Format(contextualizable.weapon.Sheet.System, _weaponSystemFormat);
            // Each line is the characteristic's label, a colon and the weapon's value with
            // modifiers; damage 12 and 3 hits per attack give the damage label with ": 12", then
            // _characteristicSeparator, then the hits label with ": 3".
            string characteristics = string.Format("{0}: {1}", _characteristicDescriptor.Contextualize(_damage), contextualizable.weapon.GetValueWithModifiers(_damage));
            characteristics += string.Format("{0}{1}: {2}", _characteristicSeparator, _characteristicDescriptor.Contextualize(_hitsPerAttack), contextualizable.weapon.GetValueWithModifiers(_hitsPerAttack));
            int cooldown = contextualizable.weapon.Cooldown;
            // A cooldown of 0 or less gives an empty string, which is still added as an item
            // below; a cooldown of 2 gives "Cooldown 2".
            string cooldownString = cooldown > 0 ? string.Format("Cooldown {0}", cooldown) : string.Empty;

            string descriptionAsString = _textFormat.Replace("[SYSTEM]", weaponSystem).Replace("[NAME]", weaponName).Replace("[CHARACTERISTICS]", characteristics).Replace("[COOLDOWN]", cooldownString);
            
            description = new Description<WeaponInstanceContext>(contextualizable, string.Empty);
            description.AddItem(EItemType.Text, $"<style=Tooltip Title>{weaponName}</style>");
            description.AddItem(EItemType.Separator, null);
            description.AddItem(EItemType.Text, $"<style=Tooltip SubTitle>{weaponSystem}</style>");
            // The preview is keyed by the UniqueId of the unit's sheet and of the weapon's sheet.
            DescriptionExtensions.AddWeaponPreview(description, contextualizable.unit.Sheet.UniqueId, contextualizable.weapon.Sheet.UniqueId);
            description.AddItem(EItemType.Text, characteristics);
            description.AddItem(EItemType.Text, cooldownString);

            using (var abilities = PoolableList<Ability>.Pool())
            {
                // Abilities come from the weapon's sheet; the separator and ability text are added
                // only when it lists any.
                contextualizable.weapon.Sheet.FillAbilities(abilities.List);

                if (!abilities.List.IsNullOrEmpty())
                {
                    description.AddItem(EItemType.Separator, null);
                    string abilitiesAsString = _abilitiesDescriptor.Contextualize(abilities.List, _abilitySeparator);
                    description.AddItem(EItemType.Text, abilitiesAsString);
                }
            }

            // Every weapon context yields a description; this override never reports false.
            return true;
        }
    }
}
