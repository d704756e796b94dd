/*
 * For a unit that has the configured ability, adds the status once. If the unit stands in any
 * electric mine's area, it adds the status again with the second argument true and shows ability
 * feedback. PostProcess always returns true and schedules TryAddStatus for the path owner on the
 * flow manager's map, not the path's graph. The coroutine ends at once for units without the
 * ability.
 */
using System.Collections;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "TeslammoPathPostProcessor", menuName = "ValleLia/" + nameof(TacticMap) + "/PathPostProcess/TeslammoPathPostProcessor")]
    internal class TeslammoPathPostProcessor : PathPostProcessor
    {
        [SerializeField]
        private string _feedback = "Teslammo";
        [SerializeField]
        private TacticMapFlowManager _flow;
        [SerializeField]
        private Ability _ability;
        [SerializeField]
        private Status _status;
        [SerializeField]
        private AoeComputer _aoeComputer;

        public IEnumerator TryAddStatus(CharacterInstance unit, TacticMapGraph graph)
        {
            if (!unit.HasAbility(_ability))
                yield break;
            unit.AddStatus(_status);
            if (IsInMineAoe(graph, unit))
            {
                unit.AddStatus(_status, true);
                // Empty or whitespace feedback text skips only the feedback display, not the
                // status.
                if (!_feedback.IsNullOrWhitespace())
                    yield return CharacterFeedback.FeedbackAbility(_feedback, unit, _ability);
            }
        }

        protected override bool PostProcess(PathContext path, out IEnumerator postProcess)
        {
            postProcess = PostProcess(path);
            return true;
        }

        private IEnumerator PostProcess(PathContext path)
        {
            return TryAddStatus(path.Owner, _flow.TacticMap);
        }

        /// <summary>
        /// Builds each mine's area with the configured AoE computer and stops at the first area
        /// that contains the unit's current node. The using blocks return the pooled lists even on
        /// an early return.
        /// </summary>
        private bool IsInMineAoe(TacticMapGraph graph, CharacterInstance owner)
        {
            using (graph.PoolPropModules(out System.Collections.Generic.List<ElectricMine> mines))
            {
                foreach (var mine in mines)
                {
                    using (mine.PoolAoeNodes(graph, _aoeComputer, out var nodesInAoe))
                    {
                        if (nodesInAoe.Contains(owner.CurrentNode))
                            return true;
                    }
                }
                return false;
            }
        }
    }
}
