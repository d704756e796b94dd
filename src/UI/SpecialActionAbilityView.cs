/*
 * Turns a special action context back into an ability context for an ability view. It finds the
 * ability that owns the special action, then fills in that ability's type description and
 * dependency chain type, always marked available and with no requirement. One ability context is
 * reused for every call.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Abilities.Descriptions;
using Rentetor.Tools;
using Rentetor.Tools.Extensions;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class SpecialActionAbilityView : SpecialActionUiElement
    {
        [SerializeField]
        private AbilitySpecialActionsTable _table;
        [SerializeField]
        private AbilityDescriptionsTable _abilityDescriptionTable;
        [SerializeField]
        private AbilityDependencyChainsTable _abilityDependencies;
        [SerializeField]
        private AbilityUI _view;
        private AbilityContext _context;
        private AbilityContext Context => _context ??= new AbilityContext();

        protected override void SetUp(SpecialActionUiContext instance)
        {
            var sa = instance?.SA;
            // sa?.IsNull() != false holds both when sa is null and when IsNull returns true, so
            // either case clears the view.
            if (sa?.IsNull() != false || !_table.TryGetFirstKey(sa, out var ability))
            {
                _view.SetInstance(null);
                return;
            }
            // Abilities without a dependency chain entry are shown as Alone.
            var chain = EChainType.Alone;
            if (_abilityDependencies.TryGetDependencyChain(ability, out var dependency))
                chain = dependency.ChainType;
            var type = _abilityDescriptionTable.GetTypeDescription(ability);
            var context = Context;
            context.ability = ability;
            context.available = true;
            context.type = type;
            context.chainType = chain;
            context.requirement = null;
            _view.SetInstance(context);
        }
    }
}
