/*
 * Lets every obstacle prop on the graph try to block its nodes, once in ComputeCache when caching
 * or on each Compute otherwise.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Props;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Path
{
    [CreateAssetMenu(fileName = nameof(BlockNodesOccupiedByObstaclesGraphComputer), menuName = "ValleLia/TacticMap/" + nameof(Path) + "/" + nameof(BlockNodesOccupiedByObstaclesGraphComputer))]
    public class BlockNodesOccupiedByObstaclesGraphComputer : GraphComputer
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
            // The pooled set of obstacle modules is released at the end of this method.
            using var _ = graph.PoolPropModulesHashset<Obstacle>(out var obstacles);
            foreach (var obstacle in obstacles) obstacle.TryBlock();
        }
    }
}
