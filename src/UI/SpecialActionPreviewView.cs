/*
 * Keeps one weapon tooltip preview in step with the current special action. Each update first
 * kills any preview this view started. It then starts a new one from the owner's sheet id, the
 * equipped weapon's sheet id and the special action id. Updates run on set-up and on registration
 * changes.
 */
using Rentetor.ValleLia.TacticMap.Weapons.UI;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class SpecialActionPreviewView : SpecialActionUiElement
    {
        private SpecialActionUiContext _registerContext = null;

        protected override void SetUp(SpecialActionUiContext context)
        {
            UpdatePreview();
        }

        protected override void AdditionnalRegister(bool register)
        {
            UpdatePreview();
        }

        private void UpdatePreview()
        {
            SpecialActionUiContext sa = Current;
            // Activity comes from isActiveAndEnabled rather than the register argument, so an
            // inactive view leaves no preview running.
            bool registered = isActiveAndEnabled;

            if (_registerContext != null)
            {
                _registerContext = null;
                WeaponTooltipPreview.TryKill();
            }
            if (registered && sa != null && sa.Owner.Safe() is not null && sa.Owner.EquippedWeapon.Safe() is not null && sa.SA.Safe() is not null)
            {
                WeaponTooltipPreview.Set(sa.Owner.Sheet.UniqueId, sa.Owner.EquippedWeapon.Sheet.UniqueId, sa.SA.UniqueId);
                _registerContext = sa;
            }
        }
    }
}
