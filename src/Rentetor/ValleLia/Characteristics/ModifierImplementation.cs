using System;
using UnityEngine;

namespace Rentetor.ValleLia.Characteristics
{
    /// <summary>
    /// One operation with its operand, applied to an int value.
    /// </summary>
    [Serializable]
    public class ModifierImplementation
    {
        /// <summary>
        /// Add is first so that a new modifier changes nothing until it is set. A set of modifiers
        /// applies them by operation, in the order of <see cref="ApplicationOrder"/>, whatever the
        /// order they were added in.
        /// </summary>
        public enum EModifierOperation
        {
            /// <summary>Adds the operand (negative to subtract).</summary>
            Add,
            /// <summary>Scales by the operand as a percentage: 150 makes 10 into 15.</summary>
            Percent,
            /// <summary>Replaces the value by the operand.</summary>
            Set,
            /// <summary>Raises the value to at least the operand.</summary>
            SetMin,
            /// <summary>Caps the value at the operand.</summary>
            SetMax,
        }

        /// <summary>
        /// Set first (it replaces the base), then the additions, the percentages, and last the
        /// bounds, so a cap always holds.
        /// </summary>
        public static readonly EModifierOperation[] ApplicationOrder =
        {
            EModifierOperation.Set,
            EModifierOperation.Add,
            EModifierOperation.Percent,
            EModifierOperation.SetMin,
            EModifierOperation.SetMax,
        };

        [SerializeField] private EModifierOperation _operation;
        [SerializeField] private int _value;

        public ModifierImplementation()
        {
        }

        public ModifierImplementation(EModifierOperation operation, int value)
        {
            _operation = operation;
            _value = value;
        }

        public EModifierOperation Operation => _operation;
        public int Value => _value;

        public int GetModifiedValue(int value)
        {
            switch (_operation)
            {
                case EModifierOperation.Add:
                    return value + _value;
                case EModifierOperation.Percent:
                    return Mathf.RoundToInt(value * _value / 100f);
                case EModifierOperation.Set:
                    return _value;
                case EModifierOperation.SetMin:
                    return Mathf.Max(value, _value);
                case EModifierOperation.SetMax:
                    return Mathf.Min(value, _value);
                default:
                    return value;
            }
        }
    }
}
