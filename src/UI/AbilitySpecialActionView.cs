/*
 * Looks up the special action tied to the ability in an ability context and hands it to a special
 * action view, with a bool target saying whether one was found. One context object is created on
 * first use, then reset and refilled on each call, so the child view always gets the same
 * instance.
 */
using Rentetor.Tools;
using UnityEngine;
using Rentetor.Tools.ValueTarget;
using Rentetor.ValleLia.Abilities;

namespace Rentetor.ValleLia.TacticMap.UI
{
    /// <summary>
    /// Will convert an ability context into a special action ui context
    /// </summary>
    internal class AbilitySpecialActionView : AbilityUiElement
    {
        [SerializeField]
        private AbilitySpecialActionsTable _table;
        [SerializeField]
        private SpecialActionUI _view;
        [SerializeField]
        private BoolTarget _isSpecialAction;
        private SpecialActionUiContext _context;
        private SpecialActionUiContext Context => _context ??= new();
        protected override void SetUp(AbilityContext instance)
        {
            var ability = instance?.ability.Safe();
            if (ability == null || !_table.TryGetValue(ability, out var sa))
            {
                _view.Safe()?.SetInstance(null);
                _isSpecialAction.SafeSetValue(false);
                return;
            }
            var context = Context;
            context.ResetElement();
            context.SA = sa;
            // Owner is cleared because no character is known here, so SpecialActionCostView treats
            // the cost as affordable.
            context.Owner = null;
            _view.Safe()?.SetInstance(context);
            _isSpecialAction.SafeSetValue(true);
        }
    }
}
