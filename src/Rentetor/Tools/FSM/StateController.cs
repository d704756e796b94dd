using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Tools.FSM
{
    /// <summary>
    /// A state of a flow, active while the component is enabled. Entering it registers its
    /// listeners and its activators (the ways out of it), then runs Activate; leaving it undoes
    /// this. The activators that leave on their own are tried only when the state asks
    /// (TryRequestNextState), e.g. once its work is done, so a state may run before they fire. A
    /// state enabled in the scene is entered when it starts; the others are entered by the
    /// activators that lead to them.
    /// </summary>
    public abstract class StateController : MonoBehaviour
    {
        [SerializeField] private List<StateActivator> _activators = new List<StateActivator>();

        private bool _entered;

        private void Start()
        {
            if (!_entered)
            {
                Enter();
            }
        }

        private void Update()
        {
            if (_entered)
            {
                UpdateController();
            }
        }

        /// <summary>
        /// Disabled or destroyed from outside: the state is left as if an activator had left it.
        /// </summary>
        private void OnDisable()
        {
            Exit();
        }

        internal void Enter()
        {
            enabled = true;
            if (_entered)
            {
                return;
            }
            _entered = true;
            Register(true);
            Activate();
        }

        internal void Exit()
        {
            if (!_entered)
            {
                return;
            }
            _entered = false;
            Register(false);
            Deactivate();
            CleanUp();
            enabled = false;
        }

        private void Register(bool toggle)
        {
            AdditionalRegister(toggle);
            foreach (StateActivator activator in _activators)
            {
                if (activator != null)
                {
                    activator.Register(this, toggle);
                }
            }
        }

        /// <summary>
        /// Asks the activators of this state, in order, whether one leaves on its own now; the first
        /// that does moves the flow on. Returns false when the flow stays here.
        /// </summary>
        protected bool TryRequestNextState()
        {
            if (!_entered)
            {
                return false;
            }
            foreach (StateActivator activator in _activators)
            {
                if (activator != null && activator.TryAutomaticActivate(this))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds (toggle true, on entering) or removes (on leaving) the listeners of the state.
        /// </summary>
        protected virtual void AdditionalRegister(bool toggle)
        {
        }

        protected abstract void Activate();

        /// <summary>
        /// Stops what Activate started, when the state is left.
        /// </summary>
        protected abstract void Deactivate();

        /// <summary>
        /// Clears what the state leaves behind, after Deactivate.
        /// </summary>
        protected abstract void CleanUp();

        /// <summary>
        /// Runs every frame while the state is active.
        /// </summary>
        protected virtual void UpdateController()
        {
        }
    }
}
