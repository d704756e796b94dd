/*
 * Builds one text from a modifier set. Fill copies the set's serialized modifiers into a pooled
 * list, and runtime modifiers are left out. Each non-null modifier is then turned into a line by
 * filling in the format chosen for its operation. The lines are joined with the caller's
 * separator. The characteristic part of each line comes from the linked characteristic descriptor.
 */
using System.Collections.Generic;
using Rentetor.Tools;
using UnityEngine;
using static Rentetor.ValleLia.Characteristics.ModifierImplementation;

namespace Rentetor.ValleLia.Characteristics
{
    /// <summary>
    /// Writes a modifier set as text, one line item per modifier, e.g. "+2 Damage".
    /// </summary>
    [CreateAssetMenu(fileName = "ModifiersDescriptor", menuName = "ValleLia/Characteristics/ModifiersDescriptor")]
    public class ModifiersDescriptor : RentetorScriptableObject
    {
        /// <summary>
        /// The text of a described modifier set.
        /// </summary>
        public readonly struct ModifiersDescription
        {
            public ModifiersDescription(string description)
            {
                Description = description;
            }

            public string Description { get; }
        }

        [SerializeField] private CharacteristicDescriptor _characteristicDescriptor;

        /// <summary>
        /// In each format, [VALUE] becomes the operand (signed for Add) and [CHARACTERISTIC] the
        /// linked characteristic.
        /// </summary>
        [SerializeField, ContextualizedText] private string _addFormat = "[VALUE] [CHARACTERISTIC]";
        [SerializeField, ContextualizedText] private string _percentFormat = "[VALUE]% [CHARACTERISTIC]";
        [SerializeField, ContextualizedText] private string _setFormat = "[CHARACTERISTIC] set to [VALUE]";
        [SerializeField, ContextualizedText] private string _setMinFormat = "[CHARACTERISTIC] at least [VALUE]";
        [SerializeField, ContextualizedText] private string _setMaxFormat = "[CHARACTERISTIC] at most [VALUE]";

        /// <summary>
        /// The asset modifiers of the set, in order, joined with the separator; a null set gives an
        /// empty text.
        /// </summary>
        public ModifiersDescription GetDescription(Modifiers modifiers, string separator)
        {
            if (modifiers == null)
            {
                return new ModifiersDescription(string.Empty);
            }

            // Both pooled lists are disposed as the using blocks end, which is only after
            // string.Join has already built the returned text.
            using (PoolableList<CharacteristicModifier>.Pool(out var entries))
            using (PoolableList<string>.Pool(out var lines))
            {
                modifiers.Fill(entries);
                foreach (var modifier in entries)
                {
                    // The serialized list can hold null entries, which are skipped rather than
                    // described, so they add neither a line nor a separator.
                    if (modifier != null)
                    {
                        lines.Add(Describe(modifier));
                    }
                }

                return new ModifiersDescription(string.Join(separator, lines));
            }
        }

        private string Describe(CharacteristicModifier modifier)
        {
            var implementation = modifier.Modifier;
            string value = implementation.Value.ToString();
            string format;
            switch (implementation.Operation)
            {
                case EModifierOperation.Add:
                    format = _addFormat;
                    // Only Add gets an explicit sign: zero and positive operands get a leading
                    // plus, so 2 reads "+2" and 0 reads "+0", while -3 keeps its own minus.
                    value = implementation.Value >= 0 ? "+" + value : value;
                    break;
                case EModifierOperation.Percent:
                    // The raw operand is shown, so a Percent modifier of 150 reads "150%" even
                    // though it turns 10 into 15.
                    format = _percentFormat;
                    break;
                case EModifierOperation.Set:
                    format = _setFormat;
                    break;
                case EModifierOperation.SetMin:
                    format = _setMinFormat;
                    break;
                // Any operation not matched above falls through to the SetMax format.
                default:
                    format = _setMaxFormat;
                    break;
            }

            string characteristic = _characteristicDescriptor.Contextualize(modifier.Characteristic);
            // [VALUE] is replaced before [CHARACTERISTIC], so a "[VALUE]" inside the
            // characteristic text is left as it is. With the default Add format, an operand of 2
            // gives "+2 " followed by the characteristic text.
            return format.Replace("[VALUE]", value).Replace("[CHARACTERISTIC]", characteristic);
        }
    }
}
