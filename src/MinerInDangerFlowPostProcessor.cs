/*
 * Warns the player when miners are inside the area-of-effect range of living enemy units whose
 * sheet is listed in _mummies. It gathers each miner whose node lies in any such unit's cached
 * range. Then, for each miner in order, it focuses the camera on the miner and the units
 * threatening it and shows an icon above each focused node. The narration line plays only before
 * the first warning. Nothing happens when no miner is in danger or no reaction line is available.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Narration;
using Rentetor.ValleLia.TacticMap.Path;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using Rentetor.Tools.Localization;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    internal class MinerInDangerFlowPostProcessor : FlowPostProcessor
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private UnitsRangeCache _ranges;
        [SerializeField] private CharacterParty _enemyParty;
        [SerializeField] private List<EnemySheet> _mummies;
        [SerializeField] private CharacterNarrationFactory _narration;
        [SerializeField] private MargaretReaction _reaction;
        [SerializeField] private LocalizedStringHandler _feedback;
        [SerializeField] private Sprite _mummyIcon;
        [SerializeField] private CharacterFeedbackConfig _feedbackConfig;

        protected override bool PostProcess(out IEnumerator postProcess)
        {
            postProcess = Run();
            return true;
        }

        private IEnumerator Run()
        {
            using(_enemyParty.PoolUnitsAliveWithSheets(_mummies, out List<CharacterInstance> mummies))
            using (PoolableList<MinerInstance>.Pool(out List<MinerInstance> minersInDanger))
            using(_flow.TacticMap.Miners.PoolNodesDic(out Dictionary<Node, MinerInstance> nodesWithMiners))
            {
                foreach (CharacterInstance mummy in mummies)
                {
                    if (_ranges.TryGetRange(mummy, out UnitRange range))
                    {
                        foreach (var nodeWithMiner in nodesWithMiners)
                        {
                            if (range.aoeNodes.Contains(nodeWithMiner.Key))
                            {
                                // Several mummies can reach the same miner, so duplicates are
                                // skipped and each miner is warned once.
                                minersInDanger.AddNotNullNoDuplicate(nodeWithMiner.Value);
                            }
                        }
                    }
                }
                
                // TryGetLine is only called when at least one miner is in danger, because of
                // short-circuit evaluation.
                if (minersInDanger.IsNullOrEmpty() || _reaction.TryGetLine(out LocalizedStringHandler line) == false)
                {
                    yield break;
                }
                
                for (int i = 0; i < minersInDanger.Count; i++)
                {
                    // With three endangered miners, i is 0, 1 and 2, so the line plays for the
                    // first miner only.
                    bool playLine = i == 0;
                    yield return Warning(minersInDanger[i], line, playLine, mummies);
                }
            }
        }

        private IEnumerator Warning(MinerInstance miner, LocalizedStringHandler line, bool playLine, List<CharacterInstance> mummies)
        {
            using (PoolMummiesInRange(miner, mummies, out List<Node> nodes))
            using(PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines))
            {
                // The line plays only for the first miner, and only when it is non-null.
                if (playLine && line is not null)
                {
                    yield return _narration.PlayMargaretClosestUnit(miner.CurrentNode, line, true);
                }
                yield return _flow.FocusMultipleTargets(nodes, true);
                foreach (Node node in nodes)
                {
                    // Each icon is lifted above the node's elevated position by the configured
                    // vertical offset.
                    Vector3 feedbackPos = node.ElevatedPosition + _feedbackConfig.VerticalOffset * Vector3.up;
                    CoroutineHelper.StartAndAddRoutine(CharacterFeedback.Feedback(_feedback, feedbackPos, _mummyIcon), routines);
                }
                yield return CoroutineHelper.WaitForRoutines(routines);
            }
        }

        /// <summary>
        /// The focus list starts with the miner's own node, then adds the node of each mummy whose
        /// range covers it. The caller disposes the returned pool.
        /// </summary>
        private PoolableList<Node> PoolMummiesInRange(MinerInstance miner, List<CharacterInstance> mummies, out List<Node> focusNodes)
        {
            PoolableList<Node> pool = PoolableList<Node>.Pool(out focusNodes);
            focusNodes.Add(miner.CurrentNode);
            foreach (CharacterInstance mummy in mummies)
            {
                if (_ranges.TryGetRange(mummy, out UnitRange range))
                {
                    if (range.aoeNodes.Contains(miner.CurrentNode))
                    {
                        focusNodes.Add(mummy.CurrentNode);
                    }
                }
            }
            return pool;
        }
    }
}
