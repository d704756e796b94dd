/*
 * Prepares the shared special-action context for a strategic asset, which has no unit of its own.
 * A dummy character with a fixed unique id is set as the user and placed on the map's first node.
 * The context is reset and filled with the map, the tilemap view, the asset and its ability. An
 * optional narration then plays before the asset prepares itself. PerformStrategicAsset later
 * requires the context's selected action to be this same asset.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Narration;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    internal class PrepareStrategicAsset : TransitionView
    {
        private const string DUMMYID = "Strategic Asset Dummy";

        [SerializeField] private SpecialActionContextReference _context;
        [SerializeField] private SpecialActionProxyReference _selectedStrategicAsset;
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private DummyCharacterInstance _dummy;
        [SerializeField] private AbilitySpecialActionsTable _abilitySpecialActionsTable;

        [Header("Narration")]
        [SerializeField] private StrategicAssetMargaretReactionTable _margaretReactions;
        [SerializeField] private CharacterNarrationFactory _narrationFactory;

        protected override IEnumerator GetRun()
        {
            if (_context.Object == null)
            {
                _context.SetObject(new SAContext());
            }
            var strategicAsset = _selectedStrategicAsset.Object;
            var context = _context.Object;
            context.Reset();
            context.tacticMap = _flow.TacticMap;
            context.view = _flow.TilemapGraph.View;
            _dummy.SetUniqueId(DUMMYID);
            context.SetUser(_dummy);
            context.selectedSpecialAction = strategicAsset;
            if (_abilitySpecialActionsTable.TryGetFirstKey(strategicAsset, out Abilities.Ability ability))
            {
                _context.Object.ability = ability;
            }

            // The dummy gets a node before Prepare runs, so the asset is prepared with a user that
            // already has a position.
            _dummy.SetNode(_flow.TacticMap.NodesList.SafeGet(0));
            yield return MargaretReaction();
            yield return strategicAsset.Prepare(context);
        }

        /// <summary>
        /// Not an iterator, so the checks run when it is called. Without a table, a factory or an
        /// entry, it returns NoWait.
        /// </summary>
        private IEnumerator MargaretReaction()
        {
            if (_margaretReactions.IsNull() || _narrationFactory.IsNull() || !_margaretReactions.TryGetEntry(_selectedStrategicAsset.Object, out Rentetor.Tools.Localization.LocalizedStringHandler line))
            {
                return CoroutineHelper.NoWait;
            }
            return _narrationFactory.PlayMargaretFirstUnit(line, false);
        }
    }
}
