/*
 * Collects the nodes an attack can reach in two views: one flat list, plus one list for each of
 * the directions Up, Down, Right and Left. Add writes to both views, and the removal, copy and
 * merge methods update both. Insertion order inside each direction list matters, because the
 * line-of-sight check walks that list from its start and stops at the first occupied node. The
 * lists are created lazily and reused, since Reset clears them instead of allocating new ones.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    public class AttackRangeContext
    {
        List<Node> _nodes;

        /// <summary>
        /// Created on first access with exactly four keys. Indexing it with any other direction
        /// throws KeyNotFoundException, which is why Add returns early on Invalid.
        /// </summary>
        private Dictionary<EDirection, List<Node>> _nodesPerDirection;

        Dictionary<EDirection, List<Node>> NodesPerDirection
        {
            get
            {
                if (_nodesPerDirection == null)
                {
                    _nodesPerDirection = new Dictionary<EDirection, List<Node>>(4);
                    _nodesPerDirection[EDirection.Up] = new List<Node>(10);
                    _nodesPerDirection[EDirection.Down] = new List<Node>(10);
                    _nodesPerDirection[EDirection.Right] = new List<Node>(10);
                    _nodesPerDirection[EDirection.Left] = new List<Node>(10);
                }

                return _nodesPerDirection;
            }
        }

        public List<Node> Nodes => _nodes ??= new List<Node>(10);
        public bool IsCopy { get; private set; } = false;

        /// <summary>
        /// There is no duplicate check: adding the same node twice, or under two directions, stores
        /// it twice in Nodes.
        /// </summary>
        public void Add(Node node, EDirection direction)
        {
            if (direction == EDirection.Invalid)
            {
                return;
            }

            NodesPerDirection[direction].Add(node);
            Nodes.Add(node);
        }

        /// <summary>
        /// Returns the key of the first direction list that contains the node, in the dictionary's
        /// enumeration order, so a node stored under two directions reports only one of them. Null,
        /// or a node not in any list, gives Invalid.
        /// </summary>
        public EDirection Direction(Node attackPivot)
        {
            if (attackPivot == null)
            {
                return EDirection.Invalid;
            }

            foreach (KeyValuePair<EDirection, List<Node>> pair in NodesPerDirection)
            {
                if (pair.Value.Contains(attackPivot))
                {
                    return pair.Key;
                }
            }

            return EDirection.Invalid;
        }

        [System.Obsolete("TERRIBLE implementation")]
        public bool HasClearLineOfSight(TacticMapGraph tacticMap, Node origin, Node attackPivot)
        {
            EDirection direction = Direction(attackPivot);
            if (direction == EDirection.Invalid)
            {
                return false;
            }

            // Steps one node back from the pivot, opposite the pivot's direction, and asks the map
            // whether anything blocks sight between the origin and that node.
            Node closestToPivot = attackPivot.Neighbour(tacticMap.NavigationGraph, direction.Reverse());
            if (tacticMap.BlocksLineOfSight(origin, closestToPivot))
            {
                return false;
            }

            // Walks the direction list in insertion order. A character on any node listed before
            // the pivot ends the walk with false, while a character on the pivot itself does not,
            // because the pivot test comes first.
            foreach (Node path in NodesPerDirection[direction])
            {
                if (path == attackPivot)
                {
                    return true;
                }

                if (tacticMap.GetCharacterOnNode(path) != null)
                {
                    return false;
                }
            }

            return false;
        }

        public void Reset()
        {
            Nodes.Clear();
            IsCopy = false;

            foreach (KeyValuePair<EDirection, List<Node>> pair in NodesPerDirection)
            {
                pair.Value.Clear();
            }
        }

        /// <summary>
        /// List.Remove drops one occurrence for each listed node. A node that Add stored under both
        /// the kept direction and a cleared direction therefore still appears once in Nodes
        /// afterwards.
        /// </summary>
        public void ClearOtherDirections(EDirection attackDirection)
        {
            foreach (KeyValuePair<EDirection, List<Node>> pair in NodesPerDirection)
            {
                if (pair.Key != attackDirection)
                {
                    foreach (Node node in pair.Value)
                    {
                        this.Nodes.Remove(node);
                    }

                    pair.Value.Clear();
                }
            }
        }

        public void FillNodes(List<Node> nodes, EDirection attackDirection)
        {
            // TryGetValue, unlike the indexer used by Add, turns Invalid or any missing direction
            // into a no-op instead of an exception.
            if (NodesPerDirection.TryGetValue(attackDirection, out List<Node> directionalNodes))
            {
                nodes.AddRangeNotNullNoDuplicate(directionalNodes);
            }
        }

        /// <summary>
        /// The out parameter nodes is the pooled list that the returned handle belongs to. It comes
        /// back already filled with the chosen direction's nodes.
        /// </summary>
        public PoolableList<Node> PoolNodes(EDirection attackDirection, out List<Node> nodes)
        {
            PoolableList<Node> poolable = PoolableList<Node>.Pool(out nodes);
            FillNodes(nodes, attackDirection);
            return poolable;
        }

        public void Copy(AttackRangeContext context)
        {
            // A null source leaves this context as it is, without resetting it.
            if (context == null)
            {
                return;
            }

            this.Reset();

            // Rebuilds Nodes from the source's direction lists, so Nodes follows direction order
            // rather than the order the source received them in.
            foreach (KeyValuePair<EDirection, List<Node>> pair in context.NodesPerDirection)
            {
                EDirection direction = pair.Key;
                foreach (Node node in pair.Value)
                {
                    this.Add(node, direction);
                }
            }

            // Set last because the Reset call above clears it.
            IsCopy = true;
        }

        /// <summary>
        /// Unlike Copy, this keeps the nodes already present and does not set IsCopy. The context
        /// must be non-null, because its lists are read directly.
        /// </summary>
        public void Merge(AttackRangeContext context)
        {
            this.Nodes.AddRangeNotNullNoDuplicate(context.Nodes);
            foreach (KeyValuePair<EDirection, List<Node>> pair in context.NodesPerDirection)
            {
                EDirection direction = pair.Key;
                NodesPerDirection[direction].AddRangeNotNullNoDuplicate(pair.Value);
            }
        }

        public bool Contains(Node node)
        {
            return Nodes.Contains(node);
        }

        /// <summary>
        /// The same sequence is passed to five removals: one for the flat list and one for each of
        /// the four direction lists.
        /// </summary>
        internal void RemoveRange(IEnumerable<Node> nodes)
        {
            Nodes.RemoveRange(nodes);
            foreach (List<Node> list in NodesPerDirection.Values)
            {
                list.RemoveRange(nodes);
            }
        }
    }
}
