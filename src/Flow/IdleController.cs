/*
 * Idle state built on character selection. With no selected character it hands over through
 * TryRequestNextState. Otherwise it clears any chosen weapon and special action on activation.
 * Right click steps back one level, and the deselect input clears weapon, action and character
 * together.
 */
using System;
using Rentetor.ValleLia.TacticMap.Weapons;
using Rentetor.Tools.Inputs;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [AddComponentMenu("ValleLia/TacticMap/Controllers/IdleController")]
    internal class IdleController : CharacterSelectionController
    {
        #region Fields

        [SerializeField]
        private InputActionValueRef _deselectAction;
        [SerializeField]
        private WeaponInstanceReference _selectedWeapon;
        [SerializeField]
        private SpecialActionProxyReference _selectedAction;

        #endregion
        #region CharacterSelectionController Methods

        private Action<InputAction> _onDeselectCallback;
        private Action<InputAction> OnDeselectCallback
        {
            get
            {
                return _onDeselectCallback ?? (_onDeselectCallback = _ => OnDeselect());
            }
        }
        protected override void AdditionalRegister(bool toggle)
        {
            base.AdditionalRegister(toggle);

            _deselectAction.SafeRegisterPerform(OnDeselectCallback, toggle);
        }
        protected override void Activate()
        {
            // base.Activate still runs first, so interaction and view are reset before the state
            // change is requested.
            if (SelectedCharacterInstance.IsNull())
            {
                base.Activate();
                TryRequestNextState();
                return;
            }

            _selectedWeapon.SetObject(null);
            _selectedAction.SetObject(null);
            base.Activate();
        }

        /// <summary>
        /// With no unit, this requests the next state. A unit that can still move only drops weapon
        /// and action. Otherwise the latest movement is cancelled if possible, and only when that
        /// fails is the unit deselected. CallUpdateCallback is called without setting a new
        /// character.
        /// </summary>
        protected override void RightClick()
        {
            CharacterInstance instance = SelectedCharacterInstance;
            if (instance.IsNull())
            {
                TryRequestNextState();
                return;
            }

            base.RightClick();

            if (instance.CanMove())
            {
                _selectedWeapon.SetObject(null);
                _selectedAction.SetObject(null);
                _selectedCharacterInstance.CallUpdateCallback();
                return;
            }
            if (_tilemapGraph.Graph.TryCancelLatestMovement(instance))
            {
                _selectedWeapon.SetObject(null);
                _selectedAction.SetObject(null);
                _selectedCharacterInstance.CallUpdateCallback();
                return;
            }
            OnDeselect();
        }

        #endregion
        #region Methods

        private void OnDeselect()
        {
            _selectedWeapon.SetObject(null);
            _selectedAction.SetObject(null);
            _selectedCharacterInstance.SetObject(null);
        }

        #endregion
    }
}
