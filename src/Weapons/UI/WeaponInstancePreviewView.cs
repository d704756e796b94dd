/*
 * Drives the shared WeaponTooltipPreview from the current weapon: an earlier preview of this view
 * is stopped, then a new one starts from the owner's and weapon's sheet ids. It starts only when
 * the component is active and the weapon has an owner and a sheet, and reruns on every setup and
 * register change.
 */
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Weapons.UI
{
    internal class WeaponInstancePreviewView : WeaponInstanceUiElement
    {
        private WeaponInstance _registerWeapon;

        protected override void SetUp(WeaponInstance instance)
        {
            UpdatePreview();
        }

        protected override void AdditionnalRegister(bool toggle)
        {
            base.AdditionnalRegister(toggle);
            UpdatePreview();
        }

        private void UpdatePreview()
        {
            WeaponInstance current = Current;
            var active = isActiveAndEnabled;

            // TryKill runs only when this view started a preview.
            if (_registerWeapon != null)
            {
                _registerWeapon = null;
                WeaponTooltipPreview.TryKill();
            }


            if (active && current != null && current.Owner != null && current.Sheet != null)
            {
                WeaponTooltipPreview
                   .Set(current.Owner.Sheet.UniqueId, current.Sheet.UniqueId);
                _registerWeapon = current;
            }
        }
    }
}
