/*
 * State activator that enters the special-action state when the selected special action is usable
 * by the selected character. It can activate through automatic polling, through a change of
 * _selectedSpecialAction, or when the attack-mode button picks a usable special action and writes
 * it to that reference. After a successful activation it stores the character's equipped weapon in
 * _selectedWeapon, and this blocks further automatic activation while that weapon stays selected.
 */
using System;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.Tools.FSM;
using Rentetor.Tools.Inputs;
using Rentetor.Tools.References;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    public class SpecialActionsActivator : StateActivator
    {
        /// <summary>
        /// The delegates are created once and cached, so registration and unregistration pass the
        /// same instance without a new allocation each time.
        /// </summary>
        private Action? _selectedSAChangedAction;
        private Action<InputAction>? _onActionPerformCallback;

        private Action SelectedSAChangedAction => _selectedSAChangedAction ??= SelectedSAChanged;
        private Action<InputAction> OnActionPerformCallback => _onActionPerformCallback ??= (_) => { OnActionPerform(); };
        
        [SerializeField] TacticMapFlowManager                 _flow;
        [SerializeField] UnitsTrackedData                     _trackedData;
        [SerializeField] CharacterInstanceReference           _selectedCharacter;
        [SerializeField] CharacterInstanceList                _selectableCharacters;
        [SerializeField] Weapons.WeaponInstanceReference      _selectedWeapon;
        [SerializeField] SpecialActionProxyReference          _selectedSpecialAction;
        [SerializeField] InputActionValueRef                  _attackModeButtonAction;

        protected override bool TryAutomaticActivation()
        {
            if(IsCurrentStateRequestedState()) return false;
            // While a weapon is selected, including the one stored by AfterActivation, automatic
            // activation is skipped.
            if(_selectedWeapon.HasValue) return false;

            var character = _selectedCharacter.Object;
            var proxy = _selectedSpecialAction.Object;

            if(   character.IsNotNull() 
               && proxy.IsNotNull()
               && _selectableCharacters.Contains(character)
               && character.Alive
               && character.CanUseSpecialAction(proxy))
                return true;
            
            return false;
        }

        protected override void AdditionalRegister(bool toggle)
        {
            // Both subscriptions receive the same toggle, so they are added or removed together.
            _selectedSpecialAction.Register(this, SelectedSAChangedAction, toggle);
            _attackModeButtonAction.SafeRegisterPerform(OnActionPerformCallback, toggle);
        }

        protected override void AfterActivation(bool success)
        {
            base.AfterActivation(success);
            
            if(!success) return;
            
            var character = _selectedCharacter.Object;

            if(character.IsNull()) return;
            
            _selectedWeapon.SafeSetObject(character.EquippedWeapon);
        }

        void SelectedSAChanged()
        {
            if(!CanActivate) return;

            var character = _selectedCharacter.Object;
            var proxy = _selectedSpecialAction.Object;

            if(   character.IsNotNull() 
               && proxy.IsNotNull()
               && proxy == character.CurrentSpecialAction
               && _selectableCharacters.Contains(character)
               && character.Alive
               && character.CanUseSpecialAction(proxy))
                RequestNextState();
        }

        void OnActionPerform()
        {
            var character = _selectedCharacter.Object;
            
            if(   !_selectableCharacters.Contains(character)
               || !character.Alive
               || !character.CanAttack()) 
                return;

            var proxy = character.CurrentSpecialAction;

            // If the current special action is usable, it is published again unchanged. Otherwise,
            // the first usable action in the character's list becomes current.
            if(CanUseSpecialAction(character, proxy))
            {
                _selectedSpecialAction.SafeSetObject(character.CurrentSpecialAction);
                return;
            }

            using var _ = character.PoolSpecialActions(false, out var specialActions);
            foreach(var sa in specialActions)
            {
                if(!CanUseSpecialAction(character, sa)) continue;
                
                // The character's current action is set before publishing, so the published value
                // is the newly chosen one. If no action is usable, nothing changes.
                character.SetSpecialAction(sa, false);
                _selectedSpecialAction.SafeSetObject(character.CurrentSpecialAction);
                return;
            }
        }

        bool CanUseSpecialAction(CharacterInstance user, SpecialActionProxy proxy)
            => proxy.IsNotNull()
            && proxy.CanUse(_flow.TacticMap, user, _trackedData);
    }
}
