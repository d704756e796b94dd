/*
 * Shows the short adrenaline type text of the ability behind a special action. It also flags
 * whether the owning character has enough adrenaline, checked against the tracked unit data.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Abilities.Descriptions;
using Rentetor.Tools;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class SpecialActionCostView : SpecialActionUiElement
    {
        [SerializeField]
        private AbilitySpecialActionsTable _specialActionTable;
        [SerializeField]
        private AbilityDescriptionsTable _descriptor;
        [SerializeField]
        private RentetorText _text;
        [SerializeField]
        private BoolTarget _hasEnough;
        [SerializeField]
        private Characters.UnitsTrackedData _trackedData;

        protected override void SetUp(SpecialActionUiContext context)
        {
            var sa = context?.SA;
            if (sa == null || !_specialActionTable.TryGetFirstKey(sa, out var ability))
            {
                _text.SafeSetText(null);
                return;
            }
            var adrenaline = _descriptor.GetTypeDescription(ability);
            _text.SafeSetText(adrenaline.shortType);
            var owner = context.Owner;
            // With no owner, as when AbilitySpecialActionView builds the context, the flag is set
            // true.
            _hasEnough.SafeSetValue(owner != null ? sa.HasEnoughAdrenaline(owner, _trackedData) : true);
        }
    }
}
