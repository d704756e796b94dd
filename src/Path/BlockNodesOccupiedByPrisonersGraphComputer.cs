/*
 * Blocks the nodes of prisoners that are flagged to block pathfinding and of every living miner,
 * in ComputeCache when caching or in Compute otherwise.
 */
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Path
{
    [CreateAssetMenu(fileName = nameof(BlockNodesOccupiedByPrisonersGraphComputer), menuName = "ValleLia/TacticMap/" + nameof(Path) + "/" + nameof(BlockNodesOccupiedByPrisonersGraphComputer))]
    public class BlockNodesOccupiedByPrisonersGraphComputer : GraphComputer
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
            foreach (var prisoner in graph.Prisoners)
            {
                // Prisoners are blocked only when BlockPathfinding is set; their Alive state is
                // not checked here.
                if (prisoner.BlockPathfinding) prisoner.CurrentNode.BlockNode(true);
            }

            foreach (var miner in graph.Miners)
            {
                // Dead miners leave their node open.
                if (!miner.Alive) continue;
                miner.CurrentNode.BlockNode(true);
            }
        }
    }
}
