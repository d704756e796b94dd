/*
 * Blocks every node that the map's boss covers. Compute does the work only when no cache is
 * active; otherwise ComputeCache has already done it.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Path
{
    [CreateAssetMenu(fileName = nameof(BlockNodesOccupiedByBossGraphComputer), menuName = "ValleLia/TacticMap/" + nameof(Path) + "/" + nameof(BlockNodesOccupiedByBossGraphComputer))]
    public class BlockNodesOccupiedByBossGraphComputer : GraphComputer
    {
        protected override void Compute(TacticMapGraph graph, CharacterInstance selectedAgent, Node target)
        {
            if(!ComputedCache) Block(graph);
        }

        protected override void ComputeCache(TacticMapGraph graph, CharacterInstance selectedAgent)
        {
            Block(graph);
        }

        private void Block(TacticMapGraph graph)
        {
            if (graph.Boss.IsNull()) return;
            // Node setup must come before FillNodes reads the boss's nodes.
            graph.Boss.SetupNodes(graph);
            // The pooled list is returned when the method exits.
            using var _ = PoolableList<Node>.Pool(out var nodes);
            graph.Boss.FillNodes(graph, nodes);
            foreach (var node in nodes) node.BlockNode(true);
        }
    }
}
