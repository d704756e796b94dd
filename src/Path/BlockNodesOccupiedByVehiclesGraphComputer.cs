/*
 * Blocks nodes that hold vehicles, in ComputeCache when caching or in Compute otherwise.
 */
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Path
{
    [CreateAssetMenu(fileName = nameof(BlockNodesOccupiedByVehiclesGraphComputer), menuName = "ValleLia/TacticMap/" + nameof(Path) + "/" + nameof(BlockNodesOccupiedByVehiclesGraphComputer))]
    public class BlockNodesOccupiedByVehiclesGraphComputer : GraphComputer
    {
        protected override void Compute(TacticMapGraph graph, CharacterInstance selectedAgent, Node target)
        {
            if(!ComputedCache) Block(graph, selectedAgent);
        }
        
        protected override void ComputeCache(TacticMapGraph graph, CharacterInstance selectedAgent)
        {
            Block(graph, selectedAgent);
        }

        private void Block(TacticMapGraph graph, CharacterInstance selectedAgent)
        {
            foreach (var vehicle in graph.Vehicles)
            {
                // An alive, empty vehicle blocks its node for every agent.
                if (vehicle.Alive && !vehicle.Occupied) 
                    vehicle.CurrentNode.BlockNode(true);

                // A driven vehicle, or any alive vehicle when the selected agent has an enemy
                // sheet, blocks its node unless the selected agent is its occupant. A player agent
                // is therefore blocked by another player's vehicle but not by its own.
                if (selectedAgent.EnemySheet != null || vehicle.Occupant != null)
                    if (vehicle.Alive && vehicle.CurrentNode != null && vehicle.Occupant != selectedAgent) vehicle.CurrentNode.BlockNode(true);
            }
        }
    }
}
