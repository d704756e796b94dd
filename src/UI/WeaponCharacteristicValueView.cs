using System;
using Rentetor.ValleLia.Characteristics;
using Rentetor.Tools.GUI;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    /// <summary>
    /// Shows the value of the chosen characteristic on the unit's weapon. It also sets a flag when
    /// that value reaches a minimum, 2 by default. The view also re-runs its setup for Current
    /// whenever the characteristic UI reports an update.
    /// </summary>
    class WeaponCharacteristicValueView : CharacterInstanceUiElement
    {
        [SerializeField] private int _testMinimalValue = 2;
        [SerializeField] private CharacteristicUI _characteristic;
        [SerializeField] private IntTarget _valueTarget;
        [SerializeField] private BoolTarget _testTarget;

        private Action _onCharacteristicChangeCallback;

        private Action OnCharacteristicChangeCallback => _onCharacteristicChangeCallback ??= OnCharacteristicChange;

        /// <summary>
        /// Adds the characteristic update subscription next to the base registration. The cached
        /// delegate lets subscribe and unsubscribe use the same instance.
        /// </summary>
        protected override void AdditionnalRegister(bool register)
        {
            base.AdditionnalRegister(register);
            _characteristic.Safe()?.RegisterUpdateCallback(OnCharacteristicChangeCallback, register);
        }

        protected override void SetUp(CharacterInstance instance)
        {
            Characteristic characteristic = _characteristic.Safe()?.GetInstance();
            // A null unit gives 0. When no characteristic UI is set, a null characteristic is
            // passed to GetWeaponValue.
            int value = instance.Safe()?.GetWeaponValue(characteristic) ?? 0;
            _valueTarget.SafeSetValue(value);
            // With the default minimum of 2, a value of 2 sets the flag and a value of 1 clears
            // it.
            _testTarget.SafeSetValue(value >= _testMinimalValue);
        }

        private void OnCharacteristicChange() => SetUp(Current);
    }
}
