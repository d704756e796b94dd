/*
 * Advances the flow when the player picks another character or undoes a movement. A selection
 * change requests the next state only while CanActivate is true. The undo input first asks the
 * tile graph to undo the player party's latest cancellable action, skipping unselectable sheets,
 * and advances only if that undo succeeded. Both callbacks are hooked up and removed together in
 * AdditionalRegister.
 */
using System;
using Rentetor.ValleLia.Characters;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using Rentetor.Tools.Inputs;
using UnityEngine.InputSystem;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    public class SelectCharacterActivator : StateActivator
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private CharacterInstanceReference _selectedCharacter;
        [SerializeField] private InputActionValueRef _undoMovementAction;

        private Action _selectedChangedAction;
        private Action SelectedChangedAction => _selectedChangedAction ??= SelectedChanged;

        private Action<InputAction> _onPerformUndoMovementCallback;
        /// <summary>
        /// Created once, so the same wrapper is passed when the handler is unregistered.
        /// </summary>
        private Action<InputAction> OnPerformUndoMovementCallback => _onPerformUndoMovementCallback ?? (_onPerformUndoMovementCallback = (action) => OnPerformUndoMovement(action));

        protected override void AdditionalRegister(bool toggle)
        {
            _selectedCharacter.Register(this, SelectedChangedAction, toggle);
            _undoMovementAction.SafeRegisterPerform(OnPerformUndoMovementCallback, toggle);
        }
        
        private void SelectedChanged()
        {
            if(!CanActivate)
                return;

            RequestNextState();
        }

        private void OnPerformUndoMovement(InputAction action)
        {
            // Unlike SelectedChanged, this path does not look at CanActivate.
            if(!_flow.TilemapGraph.Graph.TryUndoLatestActionCancellable(_playerParty, _flow.UnselectableSheets))
                return;

            RequestNextState();
        }
    }
}
