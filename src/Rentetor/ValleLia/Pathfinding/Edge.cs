using System.Collections.Generic;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.Pathfinding
{
    /// <summary>
    /// A one-way step from one node to another. Its weight is what a path pays to take it, scaled
    /// by the weight modifiers of the node it enters. A blocked edge is never taken; graph
    /// computers block and unblock edges for the unit a path is computed for.
    /// </summary>
    public class Edge : IPoolable
    {
        private float _weight = 1f;

        private Edge()
        {
        }

        internal Edge(Node from, Node to, float weight)
        {
            From = from;
            To = to;
            _weight = weight;
        }

        public Node From { get; private set; }

        public Node To { get; private set; }

        public float Weight => _weight * (To?.WeightFactor ?? 1f);

        public bool Blocked { get; private set; }

        /// <summary>
        /// True when an end is missing or deactivated.
        /// </summary>
        public bool Deactivated => From == null || To == null || From.Deactivated || To.Deactivated;

        public void Block(bool blocked)
        {
            Blocked = blocked;
        }

        /// <summary>
        /// The start node; without ignoreBlocked, null when the edge or that node is blocked.
        /// </summary>
        public Node GetFrom(bool ignoreBlocked)
        {
            return ignoreBlocked || IsOpen(From) ? From : null;
        }

        /// <summary>
        /// The end node; without ignoreBlocked, null when the edge or that node is blocked.
        /// </summary>
        public Node GetTo(bool ignoreBlocked)
        {
            return ignoreBlocked || IsOpen(To) ? To : null;
        }

        public void GetNodes(bool ignoreBlocked, out Node from, out Node to)
        {
            from = GetFrom(ignoreBlocked);
            to = GetTo(ignoreBlocked);
        }

        /// <summary>
        /// Height difference between the two ends, whatever the way.
        /// </summary>
        public int AbsoluteDelta()
        {
            return Mathf.Abs(From.ElevationDeltaTo(To));
        }

        public bool ContainsAny(List<Node> nodes)
        {
            return nodes.Contains(From) || nodes.Contains(To);
        }

        /// <summary>
        /// Makes this (pooled) edge a copy of other: same ends, weight and block.
        /// </summary>
        public void CopyFrom(Edge other)
        {
            From = other.From;
            To = other.To;
            _weight = other._weight;
            Blocked = other.Blocked;
        }

        public void Prepare()
        {
        }

        public void ResetElement()
        {
            From = null;
            To = null;
            _weight = 1f;
            Blocked = false;
        }

        public override string ToString()
        {
            return $"{From} -> {To} ({Weight}{(Blocked ? ", blocked" : string.Empty)})";
        }

        private bool IsOpen(Node node)
        {
            return !Blocked && node != null && !node.Blocked;
        }
    }
}
