/*
 * Lets the player undo the latest cancellable action of the player party, through a button or the
 * undo-movement input. The activator is available only while the graph reports such an action, and
 * it is refreshed whenever the tactic map history changes. The undo itself runs in
 * AfterActivation, so it happens only when activation succeeds.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools.FSM;
using Rentetor.Tools.Inputs;
using UnityEngine;
using System;
using UnityEngine.InputSystem;

namespace Rentetor.ValleLia.TacticMap.Flow.Activators
{
    public class UndoActionActivator : LButtonStateActivator
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private CharacterParty _playerParty;

        [SerializeField] private InputActionValueRef _undoMovementAction;

        private Action<InputAction> _onPerformUndoMovementCallback;

        private Action<InputAction> OnPerformUndoMovementCallback => _onPerformUndoMovementCallback ??= (InputAction action) => OnPerformUndoMovement();

        private Action _onHistoryChangeCallback;

        private Action OnHistoryChangeCallback => _onHistoryChangeCallback ??= OnHistoryChange;

        protected override void AdditionalRegister(bool toggle)
        {
            base.AdditionalRegister(toggle);
            
            _undoMovementAction.SafeRegisterPerform(OnPerformUndoMovementCallback, toggle);
            
            // Without a tactic map there is no history to follow, so no refresh callback is
            // attached.
            if (_flow.TacticMap != null)
                _flow.TacticMap.History.RegisterUpdateCallback(OnHistoryChangeCallback, toggle);
        }

        protected override bool AdditionalCheckForCanBeActivated()
        {
            // Unselectable sheets are passed so that the graph can leave their actions out of what
            // counts as cancellable.
            return base.AdditionalCheckForCanBeActivated() && _flow.TacticMap != null && _flow.TilemapGraph.Graph.IsLatestActionCancellable(_playerParty, _flow.UnselectableSheets);
        }

        protected override void AfterActivation(bool success)
        {
            base.AfterActivation(success);

            // A failed activation leaves the history untouched.
            if (!success)
                return;

            PerformUndo();
        }

        private void OnHistoryChange()
        {
            RefreshActivator();
        }

        private void OnPerformUndoMovement()
        {
            // Input only requests the state; the undo happens later in AfterActivation if
            // activation succeeds.
            RequestNextState();
        }

        private void PerformUndo()
        {
            // Reaching this means the availability check and the undo disagreed; it is logged as a
            // warning, not thrown.
            if (_flow.TilemapGraph.Graph.TryUndoLatestActionCancellable(_playerParty, _flow.UnselectableSheets) == false)
            {
                Debug.LogWarning($"You try to undo the last Cancelable action but this isn't possible.\nCheck the {nameof(AdditionalCheckForCanBeActivated)} to verify if it's all good.", this);
            }
        }
    }
}
