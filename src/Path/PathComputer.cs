/*
 * Post-processes computed paths: PathComputer exposes Apply, which runs a subclass's Compute on a
 * PathContext. InsertIntermediateNodesPathComputer edits the path's node list in place. Wherever
 * two consecutive nodes are not neighbours and are not both sewer drain nodes, it walks cell by
 * cell toward the later node. The cells passed on the way are then inserted between the pair.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Path
{
    public abstract class PathComputer : RentetorScriptableObject
    {
        protected abstract void Compute(PathContext path);
        public void Apply(PathContext path) => Compute(path);
    }
    
    [CreateAssetMenu(fileName = "InsertIntermediateNodesPathComputer", menuName = "ValleLia/TacticMap/Path/InsertIntermediateNodesPathComputer")]
    public class InsertIntermediateNodesPathComputer : PathComputer
    {
        protected override void Compute(PathContext context)
        {
            NodePath path = context.path;
            DijkstraGraph graph = context.Graph.NavigationGraph;
            List<Node> nodes = path.Nodes;

            // A path with fewer than two nodes has no gaps to fill.
            if (nodes.SafeCount() < 2)
                return;
            
            // Collects the nodes of SewerDrain prop modules; a gap between two such nodes stays
            // unfilled.
            using var ___modules = context.Graph.PoolPropModules<SewerDrain>(out var modules);
            using var ____sewers = modules.PoolNodes(out var sewers);

            TryConnect(graph, nodes, sewers);
        }

        private void TryConnect(DijkstraGraph graph, List<Node> nodes, List<Node> sewers)
        {
            for (int i = 0, c = nodes.Count; i < c - 1; i++)
            {
                Node start = nodes[i], end = nodes[i + 1];

                if (start.IsNeighbour(end)) 
                    continue;
				
                if (sewers.Contains(start) && sewers.Contains(end)) 
                    continue;
                
                using var __intermediateNodes = PoolableList<Node>.Pool();
                
                if (FindPathWithoutBlocking(graph, start, end, __intermediateNodes.List))
                {
                    nodes.InsertRange(i + 1, __intermediateNodes.List);
                    int count = __intermediateNodes.List.Count;
                    // Skips the inserted nodes and grows the bound: for [A, D] with B and C
                    // inserted, i goes from 0 to 2 and c from 2 to 4, so after i++ the loop stops
                    // at 3.
                    i += count;
                    c += count;
                }
            }
        }

        /// <summary>
        /// Greedy walk in which each step moves to the neighbour in the target's direction. It
        /// fails when no neighbour exists and succeeds on reaching target or a node with the same
        /// 2D coordinates, which is not added. On failure the caller discards the partial list.
        /// </summary>
        private static bool FindPathWithoutBlocking(DijkstraGraph graph, Node origin, Node target, List<Node> nodes)
        {
            Node neighbour;
            for (Node current = origin; current != target; current = neighbour)
            {
                EDirection dir = current.DirectionToNotAligned(target);
                neighbour = current.Neighbour(graph, dir);
                
                if (neighbour == null)
                    return false;
                
                if (neighbour == target || neighbour.Check2DCoordinates(target.Coordinates))
                    return true;

                nodes.Add(neighbour);
            }

            return false;
        }
    }
}
