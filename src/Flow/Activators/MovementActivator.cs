/*
 * Requests the movement state in three cases. The first is when a selectable, alive character that
 * can move is selected. The second is when the attack-mode flag changes while the selected
 * character can move. The third is when the undo-movement input cancels the selected character's
 * latest move. Listeners for the selection, the flag and the input are attached and detached
 * together in AdditionalRegister.
 */
using Values;
using Rentetor.Tools.FSM;
using Rentetor.Tools.Inputs;
using UnityEngine;
using UnityEngine.InputSystem;
using System;

namespace Rentetor.ValleLia.TacticMap.Flow.Activators
{
    public class MovementActivator : StateActivator
    {
        [SerializeField] private TacticMapFlowManager _flow;

        [SerializeField] private CharacterInstanceReference _selectedCharacterInstance;
        [SerializeField] private CharacterInstanceList _selectableCharacters;

        [SerializeField] private BoolValue _isInAttackMode;

        [SerializeField] private InputActionValueRef _undoMovementAction;

        private System.Action _attackModeChangedAction;
        private System.Action AttackModeChangedAction => _attackModeChangedAction ??= ModeChanged;

        private System.Action _selectedChangedAction;
        private System.Action SelectedChangedAction => _selectedChangedAction ??= SelectedChanged;

        private System.Action<InputAction> _onPerformUndoMovementCallback;

        private System.Action<InputAction> OnPerformUndoMovementCallback => _onPerformUndoMovementCallback ??= _ => OnPerformUndoMovement();

        protected override void AdditionalRegister(bool toggle)
        {
            _selectedCharacterInstance.Register(this, SelectedChangedAction, toggle);
            _isInAttackMode.Listen(this, AttackModeChangedAction, toggle);

            _undoMovementAction.SafeRegisterPerform(OnPerformUndoMovementCallback, toggle);
        }

        private void SelectedChanged()
        {
            if (!CanActivate)
                return;

            var character = _selectedCharacterInstance.Object;
            // The null check comes first so the membership and state checks never run on an empty
            // selection.
            if (character != null && _selectableCharacters.Contains(character) && character.Alive && character.CanMove())
                RequestNextState();
        }

        private void ModeChanged()
        {
            // Unlike SelectedChanged, this path checks neither CanActivate nor whether the
            // character is selectable or alive.
            if (_selectedCharacterInstance.Object != null && _selectedCharacterInstance.Object.CanMove())
                RequestNextState();
        }

        private void OnPerformUndoMovement()
        {
            // SafeGetObject is used because this runs from input, when the reference may hold
            // nothing.
            var character = _selectedCharacterInstance.SafeGetObject();

            // Check that the character is valid and try to cancel its latest movement (if possible).
            if (character == null || !_flow.TilemapGraph.Graph.TryCancelLatestMovement(character))
                return;

            // If we can cancel its movement, go back to movement state.
            RequestNextState();
        }
    }
}
