using UnityEngine;
using UnityEngine.UI;

namespace Rentetor.Tools.FSM
{
    /// <summary>
    /// An activator driven by a UI button: the button is interactable only while the activator
    /// can activate, and its click requests the next state.
    /// </summary>
    public class ButtonStateActivator : StateActivator
    {
        [SerializeField] private Button _button;

        protected override void AdditionalRegister(bool toggle)
        {
            if (_button == null)
            {
                return;
            }
            _button.onClick.RemoveListener(OnClick);
            if (toggle)
            {
                _button.onClick.AddListener(OnClick);
            }
        }

        protected override void SetCanActivate(bool toggle)
        {
            base.SetCanActivate(toggle);
            if (_button != null)
            {
                _button.interactable = toggle;
            }
        }

        protected virtual void OnClick()
        {
            RequestNextState();
        }
    }
}
