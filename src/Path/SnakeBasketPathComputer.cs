/*
 * Cuts a path short at the first node a snake basket is watching. ProcessPath scans the nodes
 * after the start, skipping those reached by a jump over. For each one it asks
 * FindSnakesWatchingNode whether any basket with its snake out watches the node. If one does,
 * nodes are popped from the end until that node is the target, so the move stops where the snake
 * sees it.
 */
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Path
{
    [CreateAssetMenu(fileName = "SnakeBasketPathComputer", menuName = "ValleLia/TacticMap/Path/SnakeBasketPathComputer")]
    public class SnakeBasketPathComputer : PathComputer
    {
        public bool FindSnakesWatchingNode(TacticMapGraph graph, Node target, List<SnakeBasket> watchingSnakes)
        {
            using(PoolableList<SnakeBasket> baskets = graph.PoolPropModules<SnakeBasket>())
            {
                bool found = false;
                foreach (SnakeBasket basket in baskets.List)
                {
                    // Only baskets with the snake out count; matches are collected in
                    // watchingSnakes, and the result tells whether there were any.
                    if (basket.SnakeIsOut && basket.Watches(target))
                    {
                        watchingSnakes.AddNotNullNoDuplicate(basket);
                        found = true;
                    }
                }
                return found;
            }
        }

        public void ProcessPath(PathContext context)
        {
            Rentetor.ValleLia.Pathfinding.NodePath path = context.path;
            if (path.Nodes.SafeCount() < 2)
                return;

            TacticMapGraph graph = context.Graph;
            Node obstructingNode = null;
            // Starts at 1 so the node the unit stands on never stops it.
            for (int j = 1, count = path.Nodes.Count; j < count; j++)
            {

                Node node = path.Nodes[j];

                if (context.HasJumpOver(j, out int _, out int _))
                    continue; // If the user just JumpedOver the snake, we don't make him take damages.

                if (FindSnakesWatchingNode(graph, node, null))
                {
                    obstructingNode = node;
                    break;
                }
            }

            if (obstructingNode is null)
                return;

            // For path A, B, C, D with C watched, popping repeats until C is the target.
            while(!path.Nodes.IsNullOrEmpty() && context.Target != obstructingNode)
            {
                context.Pop();
            }
        }

        protected override void Compute(PathContext context)
        {
            ProcessPath(context);
        }
    }
}
