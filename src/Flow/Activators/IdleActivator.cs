/*
 * Requests the idle state in two cases. The first is when the attack-mode flag changes while the
 * selected character can no longer move but can still attack. The second is when the selected
 * special action is cleared.
 */
using Values;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools.FSM;
using UnityEngine;
using System;

namespace Rentetor.ValleLia.TacticMap.Flow.Activators
{
    public class IdleActivator : StateActivator
    {
        [SerializeField] private CharacterInstanceReference _selectedCharacterInstance;
        [SerializeField] private BoolValue _isInAttackMode;
        [SerializeField] private SpecialActionProxyReference _selectedStrategicAsset;

        private System.Action _attackModeChangedAction;
        private System.Action AttackModeChangedAction => _attackModeChangedAction ??= ModeChanged;

        private System.Action _strategicAssetChangedAction;
        private System.Action StrategicAssetChangedAction => _strategicAssetChangedAction ??= OnStrategicAssetChanged;

        protected override void AdditionalRegister(bool toggle)
        {
            _isInAttackMode.Listen(this, AttackModeChangedAction, toggle);
            _selectedStrategicAsset.Listen(this, StrategicAssetChangedAction, toggle);
        }

        private void ModeChanged()
        {
            // Fires on any change of the flag, in either direction; a null selection never
            // requests the state.
            if (_selectedCharacterInstance.Object != null && !_selectedCharacterInstance.Object.CanMove() && _selectedCharacterInstance.Object.CanAttack())
                RequestNextState();
        }

        private void OnStrategicAssetChanged()
        {
            // Only clearing the selection requests the state; selecting a new asset does not.
            if (_selectedStrategicAsset.HasValue == false)
                RequestNextState();
        }
    }
}
