using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Tools.FSM
{
    /// <summary>
    /// A way out of the states that list it, into the next state. It listens (AdditionalRegister)
    /// only while one of those states is active, and can activate only then, when its conditions
    /// are valid and its own check passes. Activating leaves the current state, runs the
    /// transitions one after another, then enters the next state.
    /// </summary>
    public abstract class StateActivator : MonoBehaviour
    {
        [SerializeField] private StateController _nextState;
        [SerializeField] private List<FsmCondition> _conditions = new List<FsmCondition>();
        [SerializeField] private List<TransitionView> _transitions = new List<TransitionView>();

        private StateController _currentState;

        /// <summary>
        /// Whether requesting the next state would succeed, as of the latest refresh.
        /// </summary>
        public bool CanActivate { get; private set; }

        internal void Register(StateController state, bool toggle)
        {
            if (toggle)
            {
                _currentState = state;
                AdditionalRegister(true);
                RefreshActivator();
                return;
            }
            if (_currentState != state)
            {
                return;
            }
            AdditionalRegister(false);
            _currentState = null;
            SetCanActivate(false);
            Clear();
        }

        /// <summary>
        /// Activates when the activator can, and its automatic rule says so now.
        /// </summary>
        internal bool TryAutomaticActivate(StateController state)
        {
            if (_currentState != state)
            {
                return false;
            }
            RefreshActivator();
            if (!CanActivate || !TryAutomaticActivation())
            {
                return false;
            }
            Activate();
            return true;
        }

        /// <summary>
        /// Leaves the current state for the next one, when the activator can activate; AfterActivation
        /// is told whether it did.
        /// </summary>
        public void RequestNextState()
        {
            RefreshActivator();
            if (!CanActivate)
            {
                AfterActivation(false);
                return;
            }
            Activate();
        }

        private void Activate()
        {
            StateController previous = _currentState;
            Debug.Log($"<color=green>{name}</color> {previous.name} -> {(_nextState != null ? _nextState.name : "end")}", this);
            previous.Exit();
            AfterActivation(true);
            StartCoroutine(Transition());
        }

        private IEnumerator Transition()
        {
            foreach (TransitionView transition in _transitions)
            {
                if (transition != null)
                {
                    yield return transition.Run();
                }
            }
            if (_nextState != null)
            {
                _nextState.Enter();
            }
        }

        /// <summary>
        /// Whether the flow is already in the state this activator leads to.
        /// </summary>
        protected bool IsCurrentStateRequestedState()
        {
            return _currentState != null && _currentState == _nextState;
        }

        /// <summary>
        /// Computes again whether the activator can activate.
        /// </summary>
        protected void RefreshActivator()
        {
            SetCanActivate(_currentState != null && AreConditionsValid() && AdditionalCheckForCanBeActivated());
        }

        private bool AreConditionsValid()
        {
            foreach (FsmCondition condition in _conditions)
            {
                if (condition != null && !condition.IsValid())
                {
                    return false;
                }
            }
            return true;
        }

        protected virtual void SetCanActivate(bool toggle)
        {
            CanActivate = toggle;
        }

        protected virtual bool AdditionalCheckForCanBeActivated()
        {
            return true;
        }

        /// <summary>
        /// Whether the activator leaves on its own when its state asks (on entering it, or when the
        /// state tries to move on).
        /// </summary>
        protected virtual bool TryAutomaticActivation()
        {
            return false;
        }

        /// <summary>
        /// Adds (toggle true) or removes the listeners that make the activator request the next
        /// state; they are on only while a state listing it is active.
        /// </summary>
        protected virtual void AdditionalRegister(bool toggle)
        {
        }

        /// <summary>
        /// After a request: success is true when the current state was left, before the transitions
        /// run.
        /// </summary>
        protected virtual void AfterActivation(bool success)
        {
        }

        /// <summary>
        /// Releases what the activator holds, once its state is left.
        /// </summary>
        protected virtual void Clear()
        {
        }
    }
}
