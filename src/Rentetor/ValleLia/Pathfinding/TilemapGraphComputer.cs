using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using UnityEngine;

namespace Rentetor.ValleLia.Pathfinding
{
    /// <summary>
    /// Builds the navigation graph from the nodes of the rooms: every node gets an edge to each
    /// node of the four neighbouring cells, whatever their elevations (climb limits are applied
    /// later by the graph computers, by blocking edges). Also the grid arithmetic of directions
    /// and room offsets.
    /// </summary>
    public static class TilemapGraphComputer
    {
        /// <summary>
        /// Nodes connected between two frames by the asynchronous computation.
        /// </summary>
        private const int NodesPerFrame = 20;

        public static EDirection[] AllDirections { get; } =
        {
            EDirection.Up, EDirection.Left, EDirection.Down, EDirection.Right
        };

        #region Directions

        /// <summary>
        /// Graph step of the direction: Up +x, Down -x, Right +y, Left -y; zero for None.
        /// </summary>
        public static Vector3Int GetCoordinatesOffset(EDirection direction)
        {
            switch (direction)
            {
                case EDirection.Up: return new Vector3Int(1, 0, 0);
                case EDirection.Down: return new Vector3Int(-1, 0, 0);
                case EDirection.Right: return new Vector3Int(0, 1, 0);
                case EDirection.Left: return new Vector3Int(0, -1, 0);
                default: return Vector3Int.zero;
            }
        }

        public static Vector3Int GetCoordinatesOffset(EDirection direction, int distance)
        {
            Vector3Int offset = GetCoordinatesOffset(direction);
            return new Vector3Int(offset.x * distance, offset.y * distance, 0);
        }

        public static bool AreAligned(Node a, Node b, Node c)
        {
            return Node.AreAligned(a, b, c);
        }

        /// <summary>
        /// The node of nodes on the cell distance steps from node in the direction (node's own
        /// cell for 0), or null.
        /// </summary>
        public static Node GetNeighbour(List<Node> nodes, Node node, EDirection direction, int distance)
        {
            Vector3Int coordinates = node.Coordinates + GetCoordinatesOffset(direction, distance);
            foreach (Node candidate in nodes)
            {
                if (candidate.Check2DCoordinates(coordinates))
                {
                    return candidate;
                }
            }
            return null;
        }

        #endregion
        #region Rooms

        /// <summary>
        /// Graph offset of a room placed in the direction of the previous one, relative to the
        /// previous room: past its size going up or right, back by the next room's size going down
        /// or left.
        /// </summary>
        public static Vector2Int GetOffset(Vector3Int previousSize, Vector3Int nextSize, EDirection direction)
        {
            switch (direction)
            {
                case EDirection.Up: return new Vector2Int(previousSize.x, 0);
                case EDirection.Right: return new Vector2Int(0, previousSize.y);
                case EDirection.Down: return new Vector2Int(-nextSize.x, 0);
                case EDirection.Left: return new Vector2Int(0, -nextSize.y);
                default: return Vector2Int.zero;
            }
        }

        /// <summary>
        /// Same as the two-size overload for a next room of the same size.
        /// </summary>
        public static Vector2Int GetOffset(Vector3Int size, EDirection direction)
        {
            return GetOffset(size, size, direction);
        }

        /// <summary>
        /// Adds the nodes of the graph next to the main one: its nodes and edges join the main
        /// graph, and the nodes on both sides of the border get edges to each other.
        /// </summary>
        public static void ConnectGraphs(DijkstraGraph main, DijkstraGraph next)
        {
            var pairs = new List<(Node, Node)>();
            foreach (Node node in next.NodesList)
            {
                foreach (EDirection direction in AllDirections)
                {
                    List<Node> neighbours = main.GetNodesAt(Cell(node, direction));
                    if (neighbours == null)
                    {
                        continue;
                    }
                    foreach (Node neighbour in neighbours)
                    {
                        if (!next.Hashset.Contains(neighbour))
                        {
                            pairs.Add((node, neighbour));
                        }
                    }
                }
            }

            main.AddNodes(next.NodesList);
            main.Edges.AddRange(next.Edges);
            foreach ((Node node, Node neighbour) in pairs)
            {
                AddEdge(node.Connect(neighbour), main.Edges);
                AddEdge(neighbour.Connect(node), main.Edges);
            }
        }

        /// <summary>
        /// Fills frontier with the nodes of the main graph next to the other graph, and
        /// nextRoomFrontier with the nodes of the other graph next to the main one.
        /// </summary>
        public static void FillFrontier(DijkstraGraph main, DijkstraGraph next, List<Node> frontier, List<Node> nextRoomFrontier)
        {
            foreach (Node node in next.NodesList)
            {
                foreach (EDirection direction in AllDirections)
                {
                    List<Node> neighbours = main.GetNodesAt(Cell(node, direction));
                    if (neighbours == null)
                    {
                        continue;
                    }
                    foreach (Node neighbour in neighbours)
                    {
                        if (next.Hashset.Contains(neighbour))
                        {
                            continue;
                        }
                        if (!frontier.Contains(neighbour))
                        {
                            frontier.Add(neighbour);
                        }
                        if (!nextRoomFrontier.Contains(node))
                        {
                            nextRoomFrontier.Add(node);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills frontier with the nodes on the side of the room the direction points to (the
        /// farthest cells in that direction).
        /// </summary>
        public static void FillFrontier(List<Node> nodes, EDirection direction, List<Node> frontier)
        {
            Vector3Int offset = GetCoordinatesOffset(direction);
            if (offset == Vector3Int.zero || nodes == null || nodes.Count == 0)
            {
                return;
            }

            int farthest = int.MinValue;
            foreach (Node node in nodes)
            {
                farthest = Mathf.Max(farthest, Project(node, offset));
            }
            foreach (Node node in nodes)
            {
                if (Project(node, offset) == farthest && !frontier.Contains(node))
                {
                    frontier.Add(node);
                }
            }
        }

        #endregion
        #region Graph

        /// <summary>
        /// Builds the graph of the nodes at once.
        /// </summary>
        public static DijkstraGraph ComputeGraphImmediate(Vector3Int size, List<Node> nodes)
        {
            var edges = new List<Edge>(nodes.Count * 4);
            IEnumerator computation = Connect(nodes, edges, int.MaxValue);
            while (computation.MoveNext())
            {
            }
            return new DijkstraGraph(nodes, edges);
        }

        /// <summary>
        /// Builds the graph over several frames: runs nodesComputation first when given (it fills
        /// nodes), then connects the nodes. Yield the result to wait; computedGraph is then set.
        /// </summary>
        public static AsyncComputeGraph ComputeGraph(IEnumerator nodesComputation, Vector3Int size, List<Node> nodes)
        {
            return new AsyncComputeGraph(nodesComputation, nodes);
        }

        /// <summary>
        /// Gives node an edge to each node of connectAgainst on a neighbouring cell, and each of
        /// them an edge back; the new edges are added to edges.
        /// </summary>
        public static void ConnectEdges(Node node, List<Node> connectAgainst, List<Edge> edges)
        {
            foreach (Node other in connectAgainst)
            {
                if (other == node || node.Distance(other) != 1)
                {
                    continue;
                }
                AddEdge(node.Connect(other), edges);
                AddEdge(other.Connect(node), edges);
            }
        }

        /// <summary>
        /// Gives every node an edge to each node of the list on a neighbouring cell, yielding a
        /// frame every nodesPerFrame nodes; the new edges go to edges.
        /// </summary>
        private static IEnumerator Connect(List<Node> nodes, List<Edge> edges, int nodesPerFrame)
        {
            var cells = new Dictionary<Vector2Int, List<Node>>(nodes.Count);
            foreach (Node node in nodes)
            {
                Vector2Int cell = Cell(node, EDirection.None);
                if (!cells.TryGetValue(cell, out List<Node> nodesAt))
                {
                    nodesAt = new List<Node>(2);
                    cells[cell] = nodesAt;
                }
                nodesAt.Add(node);
            }

            int count = 0;
            foreach (Node node in nodes)
            {
                foreach (EDirection direction in AllDirections)
                {
                    if (!cells.TryGetValue(Cell(node, direction), out List<Node> neighbours))
                    {
                        continue;
                    }
                    foreach (Node neighbour in neighbours)
                    {
                        AddEdge(node.Connect(neighbour), edges);
                    }
                }

                if (++count >= nodesPerFrame)
                {
                    count = 0;
                    yield return null;
                }
            }
        }

        #endregion

        private static Vector2Int Cell(Node node, EDirection direction)
        {
            Vector3Int coordinates = node.BaseCoordinates + GetCoordinatesOffset(direction);
            return new Vector2Int(coordinates.x, coordinates.y);
        }

        private static int Project(Node node, Vector3Int offset)
        {
            Vector3Int coordinates = node.BaseCoordinates;
            return coordinates.x * offset.x + coordinates.y * offset.y;
        }

        private static void AddEdge(Edge edge, List<Edge> edges)
        {
            if (edge != null)
            {
                edges.Add(edge);
            }
        }

        /// <summary>
        /// Wait for an asynchronous graph computation; computedGraph is set once it is over.
        /// </summary>
        public class AsyncComputeGraph : CustomYieldInstruction
        {
            private readonly WaitForRentetorCoroutine _routine;
            public DijkstraGraph computedGraph;

            internal AsyncComputeGraph(IEnumerator nodesComputation, List<Node> nodes)
            {
                _routine = CoroutineHelper.StartCoroutine(Run(nodesComputation, nodes));
            }

            public override bool keepWaiting => _routine.keepWaiting;

            private IEnumerator Run(IEnumerator nodesComputation, List<Node> nodes)
            {
                if (nodesComputation != null)
                {
                    yield return nodesComputation;
                }

                var edges = new List<Edge>(nodes.Count * 4);
                yield return Connect(nodes, edges, NodesPerFrame);
                computedGraph = new DijkstraGraph(nodes, edges);
            }
        }
    }
}
