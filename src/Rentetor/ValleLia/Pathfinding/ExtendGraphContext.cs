using System.Collections.Generic;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.Pathfinding
{
    /// <summary>
    /// Nodes that exist outside the navigation graph for a while, e.g. the cells an attack or a
    /// special action reaches at an elevation where the map has no node.
    /// </summary>
    public class ExtendGraphContext
    {
        private readonly List<Node> _nodes = new List<Node>(10);

        public int Count => _nodes.Count;

        /// <summary>
        /// Adds the node unless it is already held.
        /// </summary>
        public void AddNode(Node node)
        {
            if (node != null && !_nodes.Contains(node))
            {
                _nodes.Add(node);
            }
        }

        public void RemoveNode(Node node)
        {
            _nodes.Remove(node);
        }

        public void Clear()
        {
            _nodes.Clear();
        }

        /// <summary>
        /// Deactivates the held nodes (they leave the coordinate lookups) and forgets them.
        /// </summary>
        public void ClearAndDeactivateNodes()
        {
            foreach (Node node in _nodes)
            {
                node.Deactivate(true);
            }
            _nodes.Clear();
        }

        /// <summary>
        /// Holds the same nodes as other; an absent other leaves this one empty.
        /// </summary>
        public void Copy(ExtendGraphContext other)
        {
            _nodes.Clear();
            if (other != null)
            {
                _nodes.AddRange(other._nodes);
            }
        }

        public void FillNodes(List<Node> nodes)
        {
            nodes.AddRange(_nodes);
        }

        public PoolableList<Node> PoolNodes(out List<Node> nodes)
        {
            PoolableList<Node> pool = PoolableList<Node>.Pool(out nodes);
            FillNodes(nodes);
            return pool;
        }

        public bool TryGetNode(Vector3Int coordinates, out Node node)
        {
            foreach (Node held in _nodes)
            {
                if (held.Coordinates == coordinates)
                {
                    node = held;
                    return true;
                }
            }

            node = null;
            return false;
        }
    }
}
