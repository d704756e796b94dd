/*
 * Decides when the state machine enters the attack state. It activates automatically when a weapon
 * is selected, no special action is selected, and the selected character is selectable, alive and
 * able to attack. A change of selected weapon requests the state under the same checks.
 * Deselecting a special action can also enter it by equipping the character's weapon, when the
 * deselect flag allows it. The attack-mode input only selects the equipped weapon, and the
 * weapon-change handler then decides.
 */
using Values;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Weapons;
using Rentetor.Tools.FSM;
using Rentetor.Tools.Inputs;
using UnityEngine;
using System;
using UnityEngine.InputSystem;

namespace Rentetor.ValleLia.TacticMap.Flow.Activators
{
    public class AttackActivator : StateActivator
    {
        [SerializeField] private CharacterInstanceReference _selectedCharacterInstance;
        [SerializeField] private CharacterInstanceList _selectableCharacters;

        [SerializeField] private WeaponInstanceReference _selectedWeapon;
        [SerializeField] private SpecialActionProxyReference _selectedSpecialAction;
        [SerializeField] private BoolValueRef _deselectSpecialActionTriggerAttackMode;

        [SerializeField] private InputActionValueRef _attackModeButtonAction;

        private System.Action _selectedWeaponChangedAction;

        /// <summary>
        /// Cached so the same delegate instance is reused across register and unregister calls
        /// instead of allocating a new one each time.
        /// </summary>
        private System.Action SelectedWeaponChangedAction => _selectedWeaponChangedAction ??= SelectedWeaponChanged;

        private System.Action _selectedSAChangedAction;

        private System.Action SelectedSAChangedAction => _selectedSAChangedAction ??= SelectedSAChanged;

        private System.Action<InputAction> _onActionPerformCallback;

        /// <summary>
        /// The lambda drops the InputAction argument; it is cached like the other delegates.
        /// </summary>
        private System.Action<InputAction> OnActionPerformCallback => _onActionPerformCallback ??= _ => OnActionPerform();

        protected override bool TryAutomaticActivation()
        {
            // No automatic activation while the requested state is already current.
            if (IsCurrentStateRequestedState())
                return false;

            if (_selectedSpecialAction.HasValue)
                return false;

            var character = _selectedCharacterInstance.Object;
            // The weapon is checked first, so the character is only inspected when a weapon is
            // selected.
            if (_selectedWeapon.Object.IsNull() || !_selectableCharacters.Contains(character) || !character.Alive || !character.CanAttack())
                return false;

            return true;
        }

        protected override void AdditionalRegister(bool toggle)
        {
            _selectedWeapon.Register(this, SelectedWeaponChangedAction, toggle);
            _selectedSpecialAction.Register(this, SelectedSAChangedAction, toggle);

            _attackModeButtonAction.SafeRegisterPerform(OnActionPerformCallback, toggle);
        }

        private void SelectedWeaponChanged()
        {
            // Ignore weapon changes while this activator is not allowed to activate.
            if (!CanActivate)
                return;

            var character = _selectedCharacterInstance.Object;
            // Same character checks as automatic activation, but without the special-action check.
            if (_selectableCharacters.Contains(character) && character.Alive && character.CanAttack() && _selectedWeapon.Object != null)
            {
                RequestNextState();
            }
        }

        private void SelectedSAChanged()
        {
            if (!CanActivate)
                return;

            // Keep the attack mode when we deselect a special action while we have selected a weapon.
            if (!_deselectSpecialActionTriggerAttackMode.SafeGetOrDefault() || _selectedSpecialAction.SafeGetObject() != null)
                return;

            var character = _selectedCharacterInstance.Object;
            if (!_selectableCharacters.Contains(character) || !character.Alive)
                return;

            if (character.CanAttack())
            {
                // The weapon-change handler is detached while the weapon is set, so only this call
                // requests the state, then it is reattached.
                _selectedWeapon.Register(this, SelectedWeaponChangedAction, false);
                _selectedWeapon.SetObject(character.EquippedWeapon);
                RequestNextState();
                _selectedWeapon.Register(this, SelectedWeaponChangedAction, true);
            }
            else
            {
                // The character cannot attack, so no state is requested; its update callback is
                // fired instead.
                character.CallUpdateCallback();
            }
        }

        private void OnActionPerform()
        {
            var character = _selectedCharacterInstance.Object;
            if (_selectableCharacters.Contains(character) && character.Alive && character.CanAttack())
                _selectedWeapon.SetObject(character.EquippedWeapon);
        }
    }
}
