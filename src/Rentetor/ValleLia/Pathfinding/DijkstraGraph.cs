using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.Pathfinding
{
    /// <summary>
    /// The nodes and edges a map (or a room being connected) walks on, with the shortest path
    /// search. Paths follow the nodes' edges, permanent and temporary, paying each edge's weight;
    /// blocked edges, blocked nodes and deactivated nodes are not entered.
    /// </summary>
    public class DijkstraGraph
    {
        /// <summary>
        /// How far (in world units) a position may be from a node's ground position and still
        /// be on its cell.
        /// </summary>
        private const float CellTolerance = 0.25f;

        private readonly List<Node> _nodes;
        private readonly HashSet<Node> _hashset;
        private readonly Dictionary<Vector2Int, List<Node>> _nodesAt2D;
        private readonly List<Edge> _edges;
        private PriorityQueue<Node, float> _frontier;
        private Dictionary<Node, Node> _previous;

        public DijkstraGraph(List<Node> nodes, List<Edge> edges)
        {
            _nodes = new List<Node>(nodes.Count);
            _hashset = new HashSet<Node>();
            _nodesAt2D = new Dictionary<Vector2Int, List<Node>>(nodes.Count);
            _edges = edges;
            AddNodes(nodes);
        }

        public List<Node> NodesList => _nodes;

        public IReadOnlyList<Node> Nodes => _nodes;

        public HashSet<Node> Hashset => _hashset;

        public List<Edge> Edges => _edges;

        private PriorityQueue<Node, float> Frontier => _frontier ??= new PriorityQueue<Node, float>(100);
        private Dictionary<Node, Node> Previous => _previous ??= new Dictionary<Node, Node>(100);

        #region Nodes

        public void AddNode(Node node)
        {
            if (node == null || !_hashset.Add(node))
            {
                return;
            }

            _nodes.Add(node);
            Vector2Int cell = Cell(node);
            if (!_nodesAt2D.TryGetValue(cell, out List<Node> nodesAt))
            {
                nodesAt = new List<Node>(2);
                _nodesAt2D[cell] = nodesAt;
            }
            nodesAt.Add(node);
        }

        public void AddNodes(List<Node> nodes)
        {
            foreach (Node node in nodes)
            {
                AddNode(node);
            }
        }

        public void RemoveNode(Node node)
        {
            if (node == null || !_hashset.Remove(node))
            {
                return;
            }

            _nodes.Remove(node);
            if (_nodesAt2D.TryGetValue(Cell(node), out List<Node> nodesAt))
            {
                nodesAt.Remove(node);
            }
        }

        public void RemoveNodes(List<Node> nodes)
        {
            foreach (Node node in nodes)
            {
                RemoveNode(node);
            }
        }

        public void Clear()
        {
            _nodes.Clear();
            _hashset.Clear();
            _nodesAt2D.Clear();
            _edges.Clear();
        }

        /// <summary>
        /// The graph's nodes on the cell, at every elevation; null when there is none.
        /// </summary>
        internal List<Node> GetNodesAt(Vector2Int cell)
        {
            return _nodesAt2D.TryGetValue(cell, out List<Node> nodesAt) ? nodesAt : null;
        }

        /// <summary>
        /// The lowest active node on the cell, or null.
        /// </summary>
        public Node GetNode(Vector2Int cell)
        {
            return Lowest(GetNodesAt(cell));
        }

        /// <summary>
        /// The lowest active node whose cell holds the world position (compared on the ground, x
        /// and y), or null.
        /// </summary>
        public Node GetNode(Vector3 position)
        {
            Node best = null;
            foreach (Node node in _nodes)
            {
                if (IsAt(node, position) && (best == null || node.Coordinates.z < best.Coordinates.z))
                {
                    best = node;
                }
            }
            return best;
        }

        /// <summary>
        /// Adds every active node whose cell holds the world position, at every elevation.
        /// </summary>
        public void FillNodes(Vector3 position, List<Node> nodes)
        {
            foreach (Node node in _nodes)
            {
                if (IsAt(node, position))
                {
                    nodes.Add(node);
                }
            }
        }

        #endregion
        #region Paths

        /// <summary>
        /// Fills path with the cheapest way from origin to target, origin included. The path is
        /// left empty when target cannot be reached. Afterwards every node of the graph holds its
        /// cost from origin (GetComputedDistance).
        /// </summary>
        public void FindPath(NodePath path, Node origin, Node target)
        {
            FindPath(path, origin, target, false);
        }

        /// <summary>
        /// Same as FindPath, walking through blocked edges and blocked nodes.
        /// </summary>
        public void FindPathIgnoreBlockers(NodePath path, Node origin, Node target)
        {
            FindPath(path, origin, target, true);
        }

        private void FindPath(NodePath path, Node origin, Node target, bool ignoreBlockers)
        {
            path.Clear();
            if (origin == null || target == null)
            {
                return;
            }

            Search(origin, ignoreBlockers);

            if (target != origin && !Previous.ContainsKey(target))
            {
                return;
            }

            List<Node> nodes = path.Nodes;
            for (Node node = target; node != origin; node = Previous[node])
            {
                nodes.Add(node);
            }
            nodes.Add(origin);
            nodes.Reverse();
            path.ComputeCost();
        }

        /// <summary>
        /// Runs the search from origin over the whole reachable graph, recording each node's
        /// cost and the node it is best reached from.
        /// </summary>
        private void Search(Node origin, bool ignoreBlockers)
        {
            foreach (Node node in _nodes)
            {
                node.SetComputedDistance(float.MaxValue);
            }
            Previous.Clear();
            Frontier.Clear();

            origin.SetComputedDistance(0f);
            Frontier.Enqueue(origin, 0f);
            while (Frontier.TryDequeue(out Node current, out float cost))
            {
                if (cost > current.GetComputedDistance())
                {
                    continue;
                }

                foreach (Edge edge in current.AllEdges())
                {
                    Node next = edge.To;
                    if (next == null || next == origin || next.Deactivated)
                    {
                        continue;
                    }
                    if (!ignoreBlockers && (edge.Blocked || next.Blocked))
                    {
                        continue;
                    }

                    float nextCost = cost + edge.Weight;
                    if (nextCost < next.GetComputedDistance())
                    {
                        next.SetComputedDistance(nextCost);
                        Previous[next] = current;
                        Frontier.Enqueue(next, nextCost);
                    }
                }
            }
        }

        #endregion

        private static Vector2Int Cell(Node node)
        {
            Vector3Int coordinates = node.BaseCoordinates;
            return new Vector2Int(coordinates.x, coordinates.y);
        }

        private static bool IsAt(Node node, Vector3 position)
        {
            if (node.Deactivated)
            {
                return false;
            }

            Vector3 ground = node.Position;
            float dx = ground.x - position.x;
            float dy = ground.y - position.y;
            return dx * dx + dy * dy <= CellTolerance * CellTolerance;
        }

        private static Node Lowest(List<Node> nodes)
        {
            if (nodes == null)
            {
                return null;
            }

            Node best = null;
            foreach (Node node in nodes)
            {
                if (!node.Deactivated && (best == null || node.Coordinates.z < best.Coordinates.z))
                {
                    best = node;
                }
            }
            return best;
        }
    }
}
