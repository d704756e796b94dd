/*
 * Shows the name of a special action, either its own display name or its owning ability's, as
 * plain text or as a link to the ability.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.Tools;
using Rentetor.Tools.Extensions;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class SpecialActionNameView : SpecialActionUiElement
    {
        [SerializeField]
        private AbilitySpecialActionsTable _specialActionTable;
        [SerializeField]
        private bool _useSADisplayName = false;
        [SerializeField]
        private RentetorText _text;
        [SerializeField]
        private bool _link = true;
        protected override void SetUp(SpecialActionUiContext context)
        {
            var sa = context?.SA;
            if (sa == null || !_specialActionTable.TryGetFirstKey(sa, out var ability))
            {
                _text.SafeSetText(null);
                return;
            }

            string name = _useSADisplayName ? sa.DisplayName : ability.DisplayName;
            // In case the name is empty, use the other choice as fallback.
            if (name.IsNullOrEmpty()) name = _useSADisplayName ? ability.DisplayName : sa.DisplayName; 
            // The link target is always the ability, even when the shown name comes from the
            // special action.
            if (_link)
                _text.SafeSetLink(name, ability);
            else
                _text.SafeSetText(name);
        }
    }
}
