/*
 * Pushes the reinforcement context's mission points right away, then returns false with a null
 * coroutine, so the flow has nothing to wait for.
 */
using System.Collections;
using Rentetor.ValleLia.TacticMap.EnemyReinforcements;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = "ReinforcementMissionEndFlowPostProcessor",
        menuName = "ValleLia/TacticMap/FlowPostProcess/ReinforcementMissionEndFlowPostProcessor")]
    internal class ReinforcementMissionEndFlowPostProcessor : FlowPostProcessor
    {
        [SerializeField] private ReinforcementTacticMapContext _context = default;

        protected override bool PostProcess(out IEnumerator postProcess)
        {
            // The work is done synchronously inside this call rather than in a coroutine.
            _context.PushMissionPoints();

            postProcess = null;
            return false;
        }
    }
}
