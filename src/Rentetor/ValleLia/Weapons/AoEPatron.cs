using System.Collections;
using System.Collections.Generic;
using Rentetor.Tools;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.Weapons
{
    /// <summary>
    /// The cells an area covers around its pivot, drawn for the North facing: x and y are the offset of a cell from
    /// the pivot, z its elevation above the pivot's. Laid out for another facing, the pattern turns with it (East a
    /// quarter turn clockwise from North, and so on); None lays it out as drawn. On each cell the area takes the node
    /// closest to the cell's elevation, among the graph's active nodes and the extended ones.
    /// </summary>
    [CreateAssetMenu(fileName = "AoEPatron", menuName = "ValleLia/Weapons/AoEPatron")]
    public class AoEPatron : RentetorScriptableObject, IEnumerable<Vector3Int>
    {
        [SerializeField] private List<Vector3Int> _cells = new List<Vector3Int> { Vector3Int.zero };

        /// <summary>
        /// Keeps the nodes of the areas laid out on one graph while the graph does not change (e.g. while the AI
        /// scores many attacks); empty until synchronized.
        /// </summary>
        public static NodesCache GraphCache { get; } = new NodesCache();

        public int GetNodesCount() => _cells.Count;

        #region Laying out

        /// <summary>
        /// The covered nodes in a pooled list that the caller disposes.
        /// </summary>
        public NodeList GetNodes(DijkstraGraph graph, Node pivot, EDirection direction)
        {
            var nodes = NodeList.Get();
            FillNodes(graph, pivot, direction, nodes.List);
            return nodes;
        }

        public void FillNodes(DijkstraGraph graph, Node pivot, EDirection direction, List<Node> nodes)
        {
            FillNodes(graph, null, pivot, direction, nodes);
        }

        /// <summary>
        /// Adds the covered nodes (each once) to nodes; the extended nodes are candidates as well as the graph's.
        /// </summary>
        public void FillNodes(DijkstraGraph graph, ExtendGraphContext extend, Node pivot, EDirection direction, List<Node> nodes)
        {
            if (graph == null || pivot == null)
            {
                return;
            }

            bool cacheable = extend.IsNullOrEmpty() && GraphCache.Matches(graph.Hashset);
            if (cacheable && GraphCache.TryFill(this, pivot, direction, nodes))
            {
                return;
            }

            using (PoolableList<Node>.Pool(out var covered))
            using (PoolableList<Node>.Pool(out var extended))
            using (PoolableList<Node>.Pool(out var candidates))
            {
                extend?.FillNodes(extended);
                foreach (var cell in _cells)
                {
                    Vector3Int target = pivot.Coordinates + Rotate(cell, direction);
                    candidates.Clear();
                    AddActiveNodes(graph.GetNodesAt(new Vector2Int(target.x, target.y)), target, candidates);
                    AddActiveNodes(extended, target, candidates);
                    AddCellNodes(candidates, target, false, covered);
                }

                if (cacheable)
                {
                    GraphCache.Store(this, pivot, direction, covered);
                }
                foreach (var node in covered)
                {
                    nodes.AddNotNullNoDuplicate(node);
                }
            }
        }

        /// <summary>
        /// Adds the nodes of the set that the pattern covers around the pivot; with allElevations every node of a
        /// covered cell, otherwise the one closest to the cell's elevation.
        /// </summary>
        public static void FillNodes(AoEPatron patron, HashSet<Node> graph, Node pivot, EDirection direction, bool allElevations, List<Node> nodes)
        {
            if (patron == null || graph == null || pivot == null)
            {
                return;
            }

            using (PoolableList<Node>.Pool(out var candidates))
            {
                foreach (var cell in patron._cells)
                {
                    Vector3Int target = pivot.Coordinates + Rotate(cell, direction);
                    candidates.Clear();
                    foreach (var node in graph)
                    {
                        if (!node.Deactivated && node.Check2DCoordinates(target))
                        {
                            candidates.Add(node);
                        }
                    }
                    AddCellNodes(candidates, target, allElevations, nodes);
                }
            }
        }

        /// <summary>
        /// Same as the set overload, over the graph's active nodes.
        /// </summary>
        public static void FillNodes(AoEPatron patron, DijkstraGraph graph, Node pivot, EDirection direction, bool allElevations, List<Node> nodes)
        {
            if (patron == null || graph == null || pivot == null)
            {
                return;
            }

            using (PoolableList<Node>.Pool(out var candidates))
            {
                foreach (var cell in patron._cells)
                {
                    Vector3Int target = pivot.Coordinates + Rotate(cell, direction);
                    candidates.Clear();
                    AddActiveNodes(graph.GetNodesAt(new Vector2Int(target.x, target.y)), target, candidates);
                    AddCellNodes(candidates, target, allElevations, nodes);
                }
            }
        }

        /// <summary>
        /// The offset of the cell for the facing: a quarter turn clockwise ((x, y) to (y, -x)) per step from North.
        /// </summary>
        private static Vector3Int Rotate(Vector3Int cell, EDirection direction)
        {
            int quarterTurns;
            switch (direction)
            {
                case EDirection.Up: quarterTurns = 1; break;
                case EDirection.Left: quarterTurns = 2; break;
                case EDirection.Down: quarterTurns = 3; break;
                default: quarterTurns = 0; break;
            }
            for (int i = 0; i < quarterTurns; i++)
            {
                cell = new Vector3Int(cell.y, -cell.x, cell.z);
            }
            return cell;
        }

        private static void AddActiveNodes(List<Node> source, Vector3Int target, List<Node> candidates)
        {
            if (source == null)
            {
                return;
            }
            foreach (var node in source)
            {
                if (!node.Deactivated && node.Check2DCoordinates(target))
                {
                    candidates.Add(node);
                }
            }
        }

        private static void AddCellNodes(List<Node> candidates, Vector3Int target, bool allElevations, List<Node> nodes)
        {
            if (allElevations)
            {
                foreach (var candidate in candidates)
                {
                    nodes.AddNotNullNoDuplicate(candidate);
                }
                return;
            }

            Node closest = null;
            foreach (var candidate in candidates)
            {
                if (closest == null || Mathf.Abs(candidate.Coordinates.z - target.z) < Mathf.Abs(closest.Coordinates.z - target.z))
                {
                    closest = candidate;
                }
            }
            nodes.AddNotNullNoDuplicate(closest);
        }

        #endregion

        #region IEnumerable

        public IEnumerator<Vector3Int> GetEnumerator() => _cells.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        #endregion

        /// <summary>
        /// The nodes of the areas laid out on the graph whose node set it was synchronized with, by pattern, pivot
        /// and facing.
        /// </summary>
        public class NodesCache
        {
            private readonly Dictionary<(AoEPatron, Node, EDirection), List<Node>> _entries =
                new Dictionary<(AoEPatron, Node, EDirection), List<Node>>();
            private HashSet<Node> _graph;

            /// <summary>
            /// Follows the graph of that node set: the entries of another graph are dropped.
            /// </summary>
            public void Synchronize(HashSet<Node> graph)
            {
                if (_graph != graph)
                {
                    _entries.Clear();
                    _graph = graph;
                }
            }

            /// <summary>
            /// Drops every entry and stops caching.
            /// </summary>
            public void Clear()
            {
                _entries.Clear();
                _graph = null;
            }

            internal bool Matches(HashSet<Node> graph) => _graph != null && _graph == graph;

            internal bool TryFill(AoEPatron patron, Node pivot, EDirection direction, List<Node> nodes)
            {
                if (!_entries.TryGetValue((patron, pivot, direction), out var cached))
                {
                    return false;
                }
                foreach (var node in cached)
                {
                    nodes.AddNotNullNoDuplicate(node);
                }
                return true;
            }

            internal void Store(AoEPatron patron, Node pivot, EDirection direction, List<Node> covered)
            {
                _entries[(patron, pivot, direction)] = new List<Node>(covered);
            }
        }
    }
}
