using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.Pathfinding
{
    /// <summary>
    /// The nodes of a move from its origin (index 0) to its target, the cost of walking them, and
    /// how far the walking unit has got (CurrentIndex).
    /// </summary>
    public class NodePath
    {
        public NodePath(List<Node> nodes)
        {
            Nodes = nodes;
        }

        public List<Node> Nodes { get; }

        /// <summary>
        /// Movement points the path costs, see ComputeCost.
        /// </summary>
        public int Cost { get; private set; }

        /// <summary>
        /// Number of steps: 0 for a path on its origin only, -1 for an empty path.
        /// </summary>
        public int Distance => Nodes.Count - 1;

        /// <summary>
        /// Index of the node the walking unit stands on.
        /// </summary>
        public int CurrentIndex { get; private set; }

        /// <summary>
        /// The node after CurrentIndex, null past the end.
        /// </summary>
        public Node NextNode => CurrentIndex + 1 < Nodes.Count ? Nodes[CurrentIndex + 1] : null;

        public EPathState State { get; private set; } = EPathState.Preview;

        public void Clear()
        {
            Nodes.Clear();
            Cost = 0;
            CurrentIndex = 0;
            State = EPathState.Preview;
        }

        /// <summary>
        /// Sums the steps: each one pays its cheapest open edge, else its cheapest edge, else its
        /// number of cells (steps added without an edge, e.g. the cells of a straight jump).
        /// </summary>
        public void ComputeCost()
        {
            float cost = 0f;
            for (int i = 1; i < Nodes.Count; i++)
            {
                cost += StepCost(Nodes[i - 1], Nodes[i]);
            }
            Cost = Mathf.RoundToInt(cost);
        }

        public void SetCost(int cost)
        {
            Cost = cost;
        }

        public void OnAgentStart()
        {
            CurrentIndex = 0;
            State = EPathState.Moving;
        }

        public void OnReachedNode()
        {
            CurrentIndex++;
        }

        public void OnAgentArrived()
        {
            CurrentIndex = Mathf.Max(0, Nodes.Count - 1);
            State = EPathState.Reached;
        }

        private static float StepCost(Node from, Node to)
        {
            float open = float.MaxValue;
            float any = float.MaxValue;
            foreach (Edge edge in from.AllEdges())
            {
                if (edge.To != to)
                {
                    continue;
                }

                float weight = edge.Weight;
                any = Mathf.Min(any, weight);
                if (!edge.Blocked)
                {
                    open = Mathf.Min(open, weight);
                }
            }

            if (open < float.MaxValue)
            {
                return open;
            }
            return any < float.MaxValue ? any : from.Distance(to);
        }
    }
}
