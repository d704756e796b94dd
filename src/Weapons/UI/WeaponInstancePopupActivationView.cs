/*
 * Registers the current weapon with a shared weapon reference while the popup trigger is active
 * and withdraws it when inactive. _registered remembers what was last registered, so switching
 * weapons first unregisters the old one before the new one is handled.
 */
using System;
using Rentetor.Tools.GUI.Popups;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Weapons.UI
{
    internal class WeaponInstancePopupActivationView : WeaponInstanceUiElement
    {
        [SerializeField] private PopupTrigger _trigger;
        [SerializeField] private WeaponInstanceReference _popupWeapon;

        private Action<bool> _onPopupTriggerCallback;

        /// <summary>
        /// Cached delegate so Listen gets the same instance when subscribing and unsubscribing.
        /// </summary>
        private Action<bool> OnPopupTriggerCallback => _onPopupTriggerCallback ??= OnPopupTrigger;
        private WeaponInstance _registered;


        protected override void AdditionnalRegister(bool toggle)
        {
            base.AdditionnalRegister(toggle);

            _trigger.Listen(OnPopupTriggerCallback, toggle);
            // Both registering and unregistering leave the weapon withdrawn until the trigger
            // fires.
            OnPopupTrigger(false);
        }

        protected override void SetUp(WeaponInstance instance)
        {
            // A new weapon stays withdrawn until the trigger fires again.
            OnPopupTrigger(false);
        }

        private void OnPopupTrigger(bool toggle)
        {
            var current = Current;
            // Only a changed weapon is unregistered here; an unchanged one is re-registered below
            // with the new toggle.
            if (_registered != Current)
            {
                _popupWeapon.RegisterObject(_registered, false);
                _registered = null;
            }

            if (current == null) return;

            // A false toggle withdraws the weapon but still records it as _registered.
            _popupWeapon.RegisterObject(current, toggle);
            _registered = current;
        }
    }
}
