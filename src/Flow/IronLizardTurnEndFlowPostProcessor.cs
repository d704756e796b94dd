/*
 * At turn end, it makes the player's living _ironLizard unit perform the first special action in
 * its list, targeted at its own node. It fills the shared SAContext with the user, action, node,
 * map and view, marks it validated, and prepares the action. It then runs the action through the
 * PerformSpecialAction found in the scene. When no such unit is alive, it returns false and no
 * coroutine.
 */
using System.Collections;
using Rentetor.ValleLia.Characters;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = "IronLizardTurnEndFlowPostProcessor",
        menuName = "ValleLia/TacticMap/FlowPostProcess/IronLizardTurnEndFlowPostProcessor")]
    internal class IronLizardTurnEndFlowPostProcessor : FlowPostProcessor
    {
        [SerializeField] private CharacterSheet _ironLizard = default;
        [SerializeField] private CharacterParty _playerParty = default;
        [SerializeField] protected TacticMapFlowManager _flow = default;
        [SerializeField] private SpecialActionContextReference _context = default;

        protected override bool PostProcess(out IEnumerator postProcess)
        {
            if (_playerParty.TryGetUnitAlive(_ironLizard, out var ironLizard) && ironLizard.IsNotNull())
            {
                postProcess = PostProcess(ironLizard);
                return true;
            }

            postProcess = null;
            return false;
        }

        private IEnumerator PostProcess(CharacterInstance ironLizard)
        {
            using (PoolableList<SpecialActionProxy>.Pool(out var actions))
            {
                ironLizard.FillSpecialActions(actions, false);
                // Only the first special action is used; if the unit has none, the coroutine ends
                // without acting.
                SpecialActionProxy selfDestruct = actions.SafeGet(0);
                if (selfDestruct.IsNull())
                    yield break;

                // The context object is created on first use and then reused; every field that is
                // read later is overwritten here on each run.
                if (_context.Object == null)
                    _context.SetObject(new SAContext());

                _context.Object.SetUser(ironLizard);
                _context.Object.selectedSpecialAction = selfDestruct;
                _context.Object.targetNode = ironLizard.CurrentNode;
                _context.Object.validated = true;
                _context.Object.tacticMap = _flow.TacticMap;
                _context.Object.view = _flow.TacticMap.TilemapGraph.View;
                yield return _context.Object.selectedSpecialAction.Prepare(_context.Object);
                // FindObjectOfType searches the loaded scene on every run.
                PerformSpecialAction performSaKit = FindObjectOfType<PerformSpecialAction>();
                yield return performSaKit.Run(ironLizard, selfDestruct);
            }
        }
    }
}
