using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.Pathfinding
{
    /// <summary>
    /// One standing place of the tactic map: a cell (x, y of Coordinates) at an elevation (z). Its
    /// outgoing edges lead to the neighbouring cells; temporary edges (jumps, climbs a computer
    /// unlocks) come on top of them until cleared. Every node is listed in the static lookups by
    /// coordinates, base coordinates and 2D cell, shared by all graphs, until it is deactivated
    /// with excludeNav.
    /// </summary>
    public class Node
    {
        /// <summary>
        /// World height of one elevation step (half a cell of 0.5).
        /// </summary>
        private const float ElevationStep = 0.25f;

        private static Dictionary<Vector3Int, List<Node>> _nodesAtCoordinate;
        private static Dictionary<Vector3Int, List<Node>> _nodesAtBaseCoordinate;
        private static Dictionary<Vector2Int, List<Node>> _nodesAt2DCoordinate;

        public static Dictionary<Vector3Int, List<Node>> NodesAtCoordinate =>
            _nodesAtCoordinate ??= new Dictionary<Vector3Int, List<Node>>(1000);
        public static Dictionary<Vector3Int, List<Node>> NodesAtBaseCoordinate =>
            _nodesAtBaseCoordinate ??= new Dictionary<Vector3Int, List<Node>>(1000);
        public static Dictionary<Vector2Int, List<Node>> NodesAt2DCoordinate =>
            _nodesAt2DCoordinate ??= new Dictionary<Vector2Int, List<Node>>(1000);

        private readonly List<Edge> _edges = new List<Edge>(4);
        private readonly List<Edge> _tempEdges = new List<Edge>(2);
        private readonly List<WeightModifier> _weightModifiers = new List<WeightModifier>(1);
        private Vector3Int _baseCoordinates;
        private bool _registered;
        private float _computedDistance = float.MaxValue;

        public Node(Vector3 position, Vector3Int coordinates)
        {
            Position = position;
            _baseCoordinates = coordinates;
            Register();
        }

        /// <summary>
        /// World position of the cell on the ground (elevation 0).
        /// </summary>
        public Vector3 Position { get; }

        /// <summary>
        /// Cell and elevation without the vertical offset.
        /// </summary>
        public Vector3Int BaseCoordinates => _baseCoordinates;

        /// <summary>
        /// Cell and elevation the node currently stands at: the base raised by the vertical offset.
        /// </summary>
        public Vector3Int Coordinates => _baseCoordinates + new Vector3Int(0, 0, VerticalOffset);

        public int z => Coordinates.z;

        /// <summary>
        /// World position of the standing place: the ground position raised by the elevation.
        /// </summary>
        public Vector3 ElevatedPosition => Position + Vector3.up * (ElevationStep * Coordinates.z);

        /// <summary>
        /// Temporary change of elevation, e.g. a vehicle standing on the node or a corpse lowering
        /// it; the path factory sets it back to 0 before each computation.
        /// </summary>
        public int VerticalOffset { get; private set; }

        /// <summary>
        /// A blocked node is never entered by a path.
        /// </summary>
        public bool Blocked { get; private set; }

        /// <summary>
        /// A deactivated node (removed room, destroyed ground) is ignored by paths and ranges.
        /// </summary>
        public bool Deactivated { get; private set; }

        /// <summary>
        /// The permanent outgoing edges.
        /// </summary>
        public List<Edge> Edges => _edges;

        /// <summary>
        /// Product of the factors of the weight modifiers on the node; entering it costs that much
        /// more.
        /// </summary>
        internal float WeightFactor
        {
            get
            {
                float factor = 1f;
                foreach (WeightModifier modifier in _weightModifiers)
                {
                    factor *= modifier.factor;
                }
                return factor;
            }
        }

        /// <summary>
        /// True when a, b and c lie on one row or one column of cells.
        /// </summary>
        public static bool AreAligned(Node a, Node b, Node c)
        {
            Vector3Int ca = a.Coordinates, cb = b.Coordinates, cc = c.Coordinates;
            return (ca.x == cb.x && cb.x == cc.x) || (ca.y == cb.y && cb.y == cc.y);
        }

        #region Edges

        /// <summary>
        /// The permanent edges followed by the temporary ones.
        /// </summary>
        public IEnumerable<Edge> AllEdges()
        {
            foreach (Edge edge in _edges)
            {
                yield return edge;
            }
            foreach (Edge edge in _tempEdges)
            {
                yield return edge;
            }
        }

        /// <summary>
        /// Adds a permanent edge to the node unless one already leads there; returns the new edge,
        /// or null when there was one.
        /// </summary>
        internal Edge Connect(Node to, float weight = 1f)
        {
            foreach (Edge edge in _edges)
            {
                if (edge.To == to)
                {
                    return null;
                }
            }

            Edge created = new Edge(this, to, weight);
            _edges.Add(created);
            return created;
        }

        /// <summary>
        /// Adds a temporary edge towards the node; it lasts until removed or until
        /// ClearTempConnexion.
        /// </summary>
        public Edge TempConnect(Node to, float weight)
        {
            Edge edge = new Edge(this, to, weight);
            _tempEdges.Add(edge);
            return edge;
        }

        /// <summary>
        /// Removes the latest temporary edge towards the node.
        /// </summary>
        public void RemoveTempConnexion(Node to)
        {
            for (int i = _tempEdges.Count - 1; i >= 0; i--)
            {
                if (_tempEdges[i].To == to)
                {
                    _tempEdges.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Removes this temporary edge, or the latest one joining the same nodes when the edge is a
        /// copy.
        /// </summary>
        public void RemoveTempConnexion(Edge edge)
        {
            if (edge == null)
            {
                return;
            }
            if (!_tempEdges.Remove(edge))
            {
                RemoveTempConnexion(edge.To);
            }
        }

        public void ClearTempConnexion()
        {
            _tempEdges.Clear();
        }

        public void ClearAllEdges()
        {
            _edges.Clear();
            _tempEdges.Clear();
        }

        /// <summary>
        /// Finds an edge towards the node, permanent first. Without includeBlocked, only an edge a
        /// path may take counts.
        /// </summary>
        public bool TryGetConnexion(Node to, bool includeBlocked, out Edge edge)
        {
            foreach (Edge candidate in AllEdges())
            {
                if (candidate.To == to && (includeBlocked || !candidate.Blocked))
                {
                    edge = candidate;
                    return true;
                }
            }

            edge = null;
            return false;
        }

        /// <summary>
        /// Removes the edges of this node that lead to target and adds them to removed.
        /// </summary>
        public void RemoveEdgesToAndFill(Node target, List<Edge> removed)
        {
            for (int i = _edges.Count - 1; i >= 0; i--)
            {
                if (_edges[i].To == target)
                {
                    removed.Add(_edges[i]);
                    _edges.RemoveAt(i);
                }
            }
            for (int i = _tempEdges.Count - 1; i >= 0; i--)
            {
                if (_tempEdges[i].To == target)
                {
                    removed.Add(_tempEdges[i]);
                    _tempEdges.RemoveAt(i);
                }
            }
        }

        #endregion
        #region State

        public void BlockNode(bool blocked)
        {
            Blocked = blocked;
        }

        public void SetBlocked(bool blocked)
        {
            Blocked = blocked;
        }

        /// <summary>
        /// With excludeNav the node also leaves the coordinate lookups, so it is no longer found by
        /// its cell.
        /// </summary>
        public void Deactivate(bool excludeNav = true)
        {
            Deactivated = true;
            if (excludeNav)
            {
                Unregister();
            }
        }

        public void Reactivate()
        {
            Deactivated = false;
            Register();
        }

        public void SetVerticalOffset(int offset)
        {
            if (offset == VerticalOffset)
            {
                return;
            }

            bool registered = _registered;
            Unregister();
            VerticalOffset = offset;
            if (registered)
            {
                Register();
            }
        }

        /// <summary>
        /// Moves the base elevation itself, e.g. when a destructible swaps its ground and top
        /// nodes.
        /// </summary>
        public void ChangeElevationPermanently(int delta)
        {
            if (delta == 0)
            {
                return;
            }

            bool registered = _registered;
            Unregister();
            _baseCoordinates.z += delta;
            if (registered)
            {
                Register();
            }
        }

        /// <summary>
        /// Adds (toggle true) or removes a weight modifier; entering the node costs the product of
        /// their factors.
        /// </summary>
        public void ModifyWeight(WeightModifier modifier, bool toggle)
        {
            if (toggle)
            {
                _weightModifiers.Add(modifier);
            }
            else
            {
                _weightModifiers.Remove(modifier);
            }
        }

        /// <summary>
        /// Cost of the cheapest path to this node found by the latest search of its graph;
        /// float.MaxValue when it was not reached.
        /// </summary>
        public float GetComputedDistance()
        {
            return _computedDistance;
        }

        internal void SetComputedDistance(float distance)
        {
            _computedDistance = distance;
        }

        #endregion
        #region Geometry

        /// <summary>
        /// Number of cell steps between the two cells (x and y), whatever the elevations.
        /// </summary>
        public int Distance(Node other)
        {
            Vector3Int a = Coordinates, b = other.Coordinates;
            return Mathf.Abs(a.x - b.x) + Mathf.Abs(a.y - b.y);
        }

        /// <summary>
        /// Cell steps from origin to this node along direction (the offset projected on its axis):
        /// negative behind origin, 0 for None.
        /// </summary>
        public int Distance(Node origin, EDirection direction)
        {
            Vector3Int step = TilemapGraphComputer.GetCoordinatesOffset(direction);
            Vector3Int offset = Coordinates - origin.Coordinates;
            return offset.x * step.x + offset.y * step.y;
        }

        /// <summary>
        /// Elevation of other minus this one: positive when other is higher.
        /// </summary>
        public int ElevationDeltaTo(Node other)
        {
            return other.Coordinates.z - Coordinates.z;
        }

        /// <summary>
        /// Elevation of this node minus other: positive when this one is higher.
        /// </summary>
        public int ElevationDeltaFrom(Node other)
        {
            return Coordinates.z - other.Coordinates.z;
        }

        public bool Check2DCoordinates(Vector3Int coordinates)
        {
            Vector3Int own = Coordinates;
            return own.x == coordinates.x && own.y == coordinates.y;
        }

        public bool Match2D(Node other)
        {
            return other != null && Check2DCoordinates(other.Coordinates);
        }

        /// <summary>
        /// True when both cells share a row or a column.
        /// </summary>
        public bool IsAligned(Node other)
        {
            Vector3Int a = Coordinates, b = other.Coordinates;
            return a.x == b.x || a.y == b.y;
        }

        /// <summary>
        /// True when the cells are one step apart.
        /// </summary>
        public bool IsNeighbour(Node other)
        {
            return other != null && Distance(other) == 1;
        }

        /// <summary>
        /// Direction of the step from this cell towards other when they are aligned; None
        /// otherwise or on the same cell.
        /// </summary>
        public EDirection DirectionTo(Node other)
        {
            Vector3Int a = Coordinates, b = other.Coordinates;
            if (a.x != b.x && a.y != b.y)
            {
                return EDirection.None;
            }
            return DirectionToNotAligned(other);
        }

        public EDirection DirectionFrom(Node other)
        {
            return other.DirectionTo(this);
        }

        /// <summary>
        /// Direction of the main axis from this cell towards other; on a diagonal tie the x axis
        /// wins. None on the same cell.
        /// </summary>
        public EDirection DirectionToNotAligned(Node other)
        {
            return (other.Coordinates - Coordinates).GetDirection();
        }

        public EDirection DirectionFromNotAligned(Node other)
        {
            return other.DirectionToNotAligned(this);
        }

        /// <summary>
        /// Among candidates, the one closest to target, ties going to the one closest to this
        /// node; null when there is none.
        /// </summary>
        public Node GetClosestInRange(Node target, List<Node> candidates)
        {
            Node closest = null;
            int bestToTarget = int.MaxValue;
            int bestToSelf = int.MaxValue;
            foreach (Node candidate in candidates)
            {
                if (candidate == null)
                {
                    continue;
                }
                int toTarget = candidate.Distance(target);
                int toSelf = candidate.Distance(this);
                if (toTarget < bestToTarget || (toTarget == bestToTarget && toSelf < bestToSelf))
                {
                    closest = candidate;
                    bestToTarget = toTarget;
                    bestToSelf = toSelf;
                }
            }
            return closest;
        }

        /// <summary>
        /// Among the nodes of a neighbouring cell, the one this node has an edge to, else the one closest in
        /// elevation; null when there is none.
        /// </summary>
        internal Node PickNeighbour(List<Node> candidates)
        {
            if (candidates == null)
            {
                return null;
            }

            Node best = null;
            foreach (Node node in candidates)
            {
                if (IsBetterNeighbour(node, best))
                {
                    best = node;
                }
            }
            return best;
        }

        internal bool IsBetterNeighbour(Node candidate, Node best)
        {
            if (candidate == this || candidate.Deactivated)
            {
                return false;
            }
            if (best == null)
            {
                return true;
            }

            bool candidateLinked = TryGetConnexion(candidate, true, out _);
            bool bestLinked = TryGetConnexion(best, true, out _);
            if (candidateLinked != bestLinked)
            {
                return candidateLinked;
            }
            return Mathf.Abs(ElevationDeltaTo(candidate)) < Mathf.Abs(ElevationDeltaTo(best));
        }

        #endregion
        #region Lookups

        private void Register()
        {
            if (_registered)
            {
                return;
            }

            _registered = true;
            Vector3Int coordinates = Coordinates;
            Add(NodesAtCoordinate, coordinates);
            Add(NodesAtBaseCoordinate, _baseCoordinates);
            Add(NodesAt2DCoordinate, new Vector2Int(coordinates.x, coordinates.y));
        }

        private void Unregister()
        {
            if (!_registered)
            {
                return;
            }

            _registered = false;
            Vector3Int coordinates = Coordinates;
            Remove(NodesAtCoordinate, coordinates);
            Remove(NodesAtBaseCoordinate, _baseCoordinates);
            Remove(NodesAt2DCoordinate, new Vector2Int(coordinates.x, coordinates.y));
        }

        private void Add<TKey>(Dictionary<TKey, List<Node>> lookup, TKey key)
        {
            if (!lookup.TryGetValue(key, out List<Node> nodes))
            {
                nodes = new List<Node>(2);
                lookup[key] = nodes;
            }
            nodes.Add(this);
        }

        private void Remove<TKey>(Dictionary<TKey, List<Node>> lookup, TKey key)
        {
            if (lookup.TryGetValue(key, out List<Node> nodes))
            {
                nodes.Remove(this);
            }
        }

        #endregion

        public override string ToString()
        {
            Vector3Int coordinates = Coordinates;
            return $"Node ({coordinates.x}, {coordinates.y}, {coordinates.z})";
        }
    }
}
