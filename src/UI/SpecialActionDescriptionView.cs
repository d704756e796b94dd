/*
 * Writes the description of the ability behind a special action. The ability is found by reverse
 * lookup in the special action table, then its description comes from the description table.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class SpecialActionDescriptionView : SpecialActionUiElement
    {
        [SerializeField]
        private AbilitySpecialActionsTable _specialActionTable;
        [SerializeField]
        private AbilityDescriptionsTable _descriptor;
        [SerializeField]
        private RentetorText _text;

        protected override void SetUp(SpecialActionUiContext context)
        {
            var sa = context?.SA;
            // Any failed lookup clears the text instead of leaving an old description.
            if (sa == null || !_specialActionTable.TryGetFirstKey(sa, out var ability) || !_descriptor.TryGetDescription(ability, out var description))
            {
                _text.SafeSetText(null);
                return;
            }

            _text.SafeSetText(description.description);
        }
    }
}
