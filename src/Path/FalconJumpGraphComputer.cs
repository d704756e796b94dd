/*
 * Lets a player path climb past its normal vertical limit by using a player ally who has Falcon
 * Jump as a step. Allies whose node has a blocked edge up to a neighbour just above the climb
 * limit get two-way temporary connections to those neighbours. A path is then searched repeatedly,
 * and each time it runs through an ally node between two nodes at the same z coordinate, the
 * temporary edge leading into that node is removed. This repeats until the path is valid or 100
 * tries have been made.
 */
using System.Collections.Generic;
using UnityEngine;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap.Path
{
    [CreateAssetMenu(fileName = nameof(FalconJumpGraphComputer), menuName = "ValleLia/TacticMap/" + nameof(Path) + "/" + nameof(FalconJumpGraphComputer))]
    internal class FalconJumpGraphComputer : GraphComputer
    {
        [SerializeField]
        private int _climbBonus = 2;
        [SerializeField]
        private Characteristic _verticalClimb;
        [SerializeField]
        private Ability _falconJump;
        [SerializeField]
        private CharacterParty _playerParty;
        [SerializeField]
        private PathFactory _pathFactory;
        
        protected override void Compute(TacticMapGraph graph, CharacterInstance selectedAgent, Node target)
        {
            // Only player agents benefit, and only when someone in the party has the ability.
            if (!selectedAgent.IsPlayer() || !_playerParty.AnyHasAbility(_falconJump)) return;
            var maxClimb = selectedAgent.GetCharacteristicValue(_verticalClimb);
            using var validNodes = PoolValidNodes(graph, selectedAgent, target, maxClimb);
            using var processed = PoolableList<Edge>.Pool();
            // A single pooled path context is reused across all retries.
            using var path = StaticPooler<PathContext>.Get();
            foreach (var node in validNodes.List) Process(graph, selectedAgent, maxClimb, node, processed.List);
            // The body is empty: each CheckValid call runs a path search and may remove one
            // temporary edge, and the loop stops once a check passes or after 100 tries.
            for (var i = 0; !CheckValid(path, graph, selectedAgent, target, validNodes.List, processed.List) && i < 100; i++) {}
        }

        /// <summary>
        /// Nothing is recomputed on a target change; all the work happens in Compute.
        /// </summary>
        protected override void RecomputeTargetChanged(TacticMapGraph graph, CharacterInstance selectedAgent, Node target)
        {
        }

        protected override void ComputeCache(TacticMapGraph graph, CharacterInstance selectedAgent)
        {
        }
        
        private PoolableList<Node> PoolValidNodes(TacticMapGraph graph, CharacterInstance selectedAgent, Node target, int maxClimb)
        {
            var list = PoolableList<Node>.Pool();
            foreach (var agent in graph.Agents)
            {
                // Eligible step nodes belong to alive player allies other than the selected agent,
                // with the ability, that stand on a node but not on the target.
                if (!agent.Alive || !agent.IsPlayer() || agent == selectedAgent || agent.CurrentNode == target || agent.CurrentNode == null || !agent.HasAbility(_falconJump)) continue;
                var node = agent.CurrentNode;
                foreach (var edge in node.Edges)
                {
                    if (!edge.Blocked || edge.Deactivated) continue;
                    var elevation = edge.GetTo(true).ElevationDeltaFrom(node);
                    // Only rises inside the bonus window count. The delta is signed, so drops
                    // never qualify.
                    if (elevation > maxClimb && elevation <= maxClimb + _climbBonus)
                    {
                        list.List.AddNotNullNoDuplicate(agent.CurrentNode);
                        // One qualifying edge is enough to add the node.
                        break;
                    }
                }
            }
            return list;
        }

        private void Process(TacticMapGraph graph, CharacterInstance selectedAgent, int maxClimb, Node node, List<Edge> processedEdges)
        {
            foreach (var edge in node.Edges)
            {
                if (!edge.Blocked || edge.Deactivated) continue;
                var neighbour = edge.GetTo(true);
                // The selected agent's own node counts as free, so the agent can reach the ally.
                if (!graph.IsNodeFree(neighbour) && neighbour != selectedAgent.CurrentNode) continue;
                var elevation = neighbour.ElevationDeltaFrom(node);
                // Edges within the bonus window, and blocked edges within the normal climb in
                // either direction, are opened.
                if (elevation > maxClimb && elevation <= maxClimb + _climbBonus) Unblock(edge, processedEdges);
                else if(Mathf.Abs(elevation) <= maxClimb) Unblock(edge, processedEdges);
            }
            // The offset is applied even when no edge from this node was opened.
            node.SetVerticalOffset(_climbBonus);
        }

        private void Unblock(Edge edge, List<Edge> processed)
        {
            edge.GetNodes(true, out var a, out var b);
            // Each missing direction gets its own weight-1 connection, so one edge can add two
            // entries.
            if (!a.TryGetConnexion(b, false, out _)) processed.Add(a.TempConnect(b, 1f));
            if (!b.TryGetConnexion(a, false, out _)) processed.Add(b.TempConnect(a, 1f));
        }

        private bool CheckValid(PathContext path, TacticMapGraph graph, CharacterInstance selectedAgent, Node target, List<Node> nodesWithFalconJump, List<Edge> processed)
        {
            // With no temporary edges left there is nothing to undo, so the check passes.
            if (processed.IsNullOrEmpty()) return true;
            _pathFactory.FindAndProcessPath(path, graph, selectedAgent, target);
            // A path that avoids every ally node needs no correction.
            if (path == null || !path.path.Nodes.ContainsAny(nodesWithFalconJump)) return true;
            var nodes = path.path.Nodes;
            foreach (var nodeWithFalconJump in nodesWithFalconJump)
            {
                if (FindInvalidBonusEdges(nodes, nodeWithFalconJump, processed)) return false;
            }
            return true;
        }

        private bool FindInvalidBonusEdges(List<Node> nodes, Node nodeWithFalconJump, List<Edge> processed)
        {
            var index = nodes.IndexOf(nodeWithFalconJump);
            // An ally node that is missing from the path, first on it or last on it has no
            // incoming step to check.
            if (index < 1 || index == nodes.Count - 1) return false;
            var prev = nodes[index-1];
            var next = nodes[index+1];
            // Only a pass-through between nodes at the same z value is undone; any other route
            // through the ally is kept.
            if (prev.Coordinates.z != next.Coordinates.z) return false;
            var bonusEdge = FindEdgeBetweenNodes(prev, nodeWithFalconJump, processed);
            if (bonusEdge == null) return false;
            processed.Remove(bonusEdge);
            // Removing the edge from both the list and its source node makes the next search take
            // another route.
            bonusEdge.From.RemoveTempConnexion(bonusEdge);
            return true;
        }

        private Edge FindEdgeBetweenNodes(Node prev, Node to, List<Edge> processed)
        {
            foreach (var edge in processed)
            {
                // Direction matters: only the edge going from the previous node into the ally node
                // is matched.
                if (edge.From == prev && edge.To == to) return edge;
            }

            return null;
        }
    }
}
