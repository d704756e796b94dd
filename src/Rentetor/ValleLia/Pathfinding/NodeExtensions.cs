using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.Pathfinding
{
    /// <summary>
    /// Helpers over nodes and node collections, and the static forms of the node queries for
    /// callers that name this class.
    /// </summary>
    public static class NodeExtensions
    {
        /// <summary>
        /// Half the size of a cell on the ground, in world units.
        /// </summary>
        private static readonly Vector3 HalfCell = new Vector3(0.5f, 0.25f, 0f);

        /// <summary>
        /// The node one step away in the direction, among the graph's active nodes on that cell:
        /// the one the node has an edge to, else the one closest in elevation. Null when there is
        /// none, or for a null node (so that steps can be chained past the map's edge).
        /// </summary>
        public static Node Neighbour(this Node node, DijkstraGraph graph, EDirection direction)
        {
            return node.DistantNeighbour(graph, direction, 1);
        }

        public static Node DistantNeighbour(this Node node, DijkstraGraph graph, EDirection direction, int distance)
        {
            return node.DistantNeighbour(graph, TilemapGraphComputer.GetCoordinatesOffset(direction, distance));
        }

        /// <summary>
        /// The node on the cell at the given offset (x, y) from the node; see Neighbour for the
        /// choice between elevations.
        /// </summary>
        public static Node DistantNeighbour(this Node node, DijkstraGraph graph, Vector3Int orientedOffset)
        {
            if (node == null || graph == null)
            {
                return null;
            }

            Vector3Int coordinates = node.Coordinates + orientedOffset;
            return node.PickNeighbour(graph.GetNodesAt(new Vector2Int(coordinates.x, coordinates.y)));
        }

        /// <summary>
        /// Same as the graph overload, looking among the given nodes.
        /// </summary>
        public static Node DistantNeighbour(this Node node, HashSet<Node> nodes, EDirection direction, int distance)
        {
            if (node == null)
            {
                return null;
            }

            Vector3Int coordinates = node.Coordinates + TilemapGraphComputer.GetCoordinatesOffset(direction, distance);
            Node best = null;
            foreach (Node candidate in nodes)
            {
                if (candidate.Check2DCoordinates(coordinates) && node.IsBetterNeighbour(candidate, best))
                {
                    best = candidate;
                }
            }
            return best;
        }

        public static int Distance(Node a, Node b)
        {
            return a.Distance(b);
        }

        public static EDirection DirectionToNotAligned(Node from, Node to)
        {
            return from.DirectionToNotAligned(to);
        }

        public static EDirection DirectionFromNotAligned(Node to, Node from)
        {
            return to.DirectionFromNotAligned(from);
        }

        public static int ElevationDeltaTo(Node from, Node to)
        {
            return from.ElevationDeltaTo(to);
        }

        /// <summary>
        /// Mean of the nodes' elevated positions; zero without nodes.
        /// </summary>
        public static Vector3 Barycentre(this IEnumerable<Node> nodes)
        {
            Vector3 sum = Vector3.zero;
            int count = 0;
            if (nodes != null)
            {
                foreach (Node node in nodes)
                {
                    if (node == null)
                    {
                        continue;
                    }
                    sum += node.ElevatedPosition;
                    count++;
                }
            }
            return count == 0 ? Vector3.zero : sum / count;
        }

        /// <summary>
        /// The node of the list with the fewest cell steps to target (the first on a tie), or
        /// null for an empty list.
        /// </summary>
        public static Node GetClosestInRange(this List<Node> nodes, Node target)
        {
            Node closest = null;
            int best = int.MaxValue;
            foreach (Node node in nodes)
            {
                int distance = node.Distance(target);
                if (distance < best)
                {
                    closest = node;
                    best = distance;
                }
            }
            return closest;
        }

        /// <summary>
        /// The node of the list with the most cell steps from origin (the first on a tie), or null
        /// for an empty list.
        /// </summary>
        public static Node GetFarthestInRange(this List<Node> nodes, Node origin)
        {
            Node farthest = null;
            int best = -1;
            foreach (Node node in nodes)
            {
                int distance = node.Distance(origin);
                if (distance > best)
                {
                    farthest = node;
                    best = distance;
                }
            }
            return farthest;
        }

        public static bool IsNullOrEmpty(this ExtendGraphContext extend)
        {
            return extend == null || extend.Count == 0;
        }

        /// <summary>
        /// Screen rectangle covering the node's cell, kept inside screen.
        /// </summary>
        public static Rect GetScreenPositionRect(this Node node, Camera camera, Rect screen)
        {
            return GetScreenPositionRect(new[] { node }, camera, screen);
        }

        /// <summary>
        /// Screen rectangle covering the cells of the nodes, kept inside screen.
        /// </summary>
        public static Rect GetScreenPositionRect(this IEnumerable<Node> nodes, Camera camera, Rect screen)
        {
            float xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue;
            foreach (Node node in nodes)
            {
                if (node == null)
                {
                    continue;
                }

                Vector3 low = camera.WorldToScreenPoint(node.ElevatedPosition - HalfCell);
                Vector3 high = camera.WorldToScreenPoint(node.ElevatedPosition + HalfCell);
                xMin = Mathf.Min(xMin, Mathf.Min(low.x, high.x));
                yMin = Mathf.Min(yMin, Mathf.Min(low.y, high.y));
                xMax = Mathf.Max(xMax, Mathf.Max(low.x, high.x));
                yMax = Mathf.Max(yMax, Mathf.Max(low.y, high.y));
            }

            if (xMin > xMax)
            {
                return Rect.zero;
            }

            xMin = Mathf.Clamp(xMin, screen.xMin, screen.xMax);
            xMax = Mathf.Clamp(xMax, screen.xMin, screen.xMax);
            yMin = Mathf.Clamp(yMin, screen.yMin, screen.yMax);
            yMax = Mathf.Clamp(yMax, screen.yMin, screen.yMax);
            return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
        }
    }
}
