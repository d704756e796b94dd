using Rentetor.Tools;
using Rentetor.Tools.GUI.Popups;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    /// <summary>
    /// Keeps the popup's context reference in step with this element's current action.
    /// </summary>
    internal class SpecialActionPopupActivationView : SpecialActionUiElement
    {
        [SerializeField]
        private PopupTrigger _trigger;// used in order to ensure consistency for the popup open and close, as well as for transitions
        [SerializeField]
        private SpecialActionUiContextReference _popupSA;// reference used in the popup prefab in order to show and hide the right informations
        private System.Action<bool> _onPopupTriggerCallback;
        private System.Action<bool> OnPopupTriggerCallback => _onPopupTriggerCallback ??= OnPopupTrigger;
        private SpecialActionUiContext _registered;
        protected override void AdditionnalRegister(bool toggle)
        {
            base.AdditionnalRegister(toggle);
            _trigger.Listen(OnPopupTriggerCallback, toggle); // listen for popup toggling changes
            // Registering or unregistering always starts with the popup closed.
            OnPopupTrigger(false);
        }
        protected override void SetUp(SpecialActionUiContext a)
        {
            OnPopupTrigger(false);
        }

        private void OnPopupTrigger(bool toggle)
        {
            var sa = Current;
            // If the current action changed, the old one is unregistered so the popup does not
            // keep showing it.
            if (_registered != Current)
            {
                _popupSA.RegisterObject(_registered, false);
                _registered = null;
            }
            if (sa == null) return;
            // Also called with false, which keeps the action registered but hidden.
            _popupSA.RegisterObject(sa, toggle);// toggle the object
            _registered = sa;
        }
    }
}
