using System;
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.Tools.FSM
{
    /// <summary>
    /// An activator driven by a button: the button is interactable only while the activator can
    /// activate, and its click requests the next state.
    /// </summary>
    public class LButtonStateActivator : StateActivator
    {
        [SerializeField] private LButton _button;

        private Action _onClick;
        private Action OnClickCallback => _onClick ??= RequestNextState;

        protected override void AdditionalRegister(bool toggle)
        {
            _button.Listen(OnClickCallback, toggle);
        }

        protected override void SetCanActivate(bool toggle)
        {
            base.SetCanActivate(toggle);
            _button.SafeSetInteractable(toggle);
        }
    }
}
