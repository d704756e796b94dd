/*
 * Marks nodes that hold other agents as blocked for the selected agent. Non-player agents are
 * blocked by every other agent. Player agents may pass through agents that have one of the
 * go-through abilities and lack the solid light status, but may never stop on them. The cache
 * splits the occupied nodes into blocking and passable lists, and Compute then needs only the
 * target to decide on the passable ones.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Path
{
    [CreateAssetMenu(fileName = nameof(BlockNodesOccupiedByAgentsGraphComputer), menuName = "ValleLia/TacticMap/" + nameof(Path) + "/" + nameof(BlockNodesOccupiedByAgentsGraphComputer))]
    public class BlockNodesOccupiedByAgentsGraphComputer : GraphComputer
    {
        [SerializeField]
        private List<Ability> _goThroughAbilities;
        [SerializeField] 
        private Status _solidLight;
        
        private List<Node> _blocked;
        private List<Node> _notBlocked;

        private List<Node> Blocked => _blocked ??= new List<Node>(50);
        private List<Node> NotBlocked => _notBlocked ??= new List<Node>(50);
        
        public override void Clear()
        {
            _blocked?.Clear();
            _notBlocked?.Clear();
        }
        
        protected override void Compute(TacticMapGraph graph, CharacterInstance selectedAgent, Node target)
        {
            // Any missing input, including an empty agent list, leaves all nodes as they are.
            if(graph == null || graph.Agents.IsNullOrEmpty() || selectedAgent.IsNull() || target == null) return;

            if (ComputedCache)
            {
                foreach (var node in NotBlocked)
                {
                    // Passable agent nodes are blocked only when they are the target, so a path
                    // can cross them but cannot end on them.
                    var value = node == target;
                    node.BlockNode(value);
                }
            }
            else
            {
                foreach (var agent in graph.Agents)
                {
                    // The selected agent's own node and any node it shares with another agent are
                    // never touched.
                    if (agent.IsNull() || agent == selectedAgent || agent.CurrentNode == null || agent.CurrentNode == selectedAgent.CurrentNode) continue;
                    var blocks = Blocks(selectedAgent, target, agent);
                    // Writes both ways: a non-blocking agent's node is explicitly set unblocked.
                    agent.CurrentNode.BlockNode(blocks);
                }
            }
        }

        protected override void ComputeCache(TacticMapGraph graph, CharacterInstance selectedAgent)
        {
            Blocked.Clear();
            NotBlocked.Clear();

            foreach (var agent in graph.Agents)
            {
                // Unlike Compute, this loop has no null check on the agent.
                if (agent == selectedAgent || agent.CurrentNode == null || agent.CurrentNode == selectedAgent.CurrentNode) continue;
                // A non-player selected agent is blocked by everyone; a player is blocked only by
                // agents that fail the go-through rule.
                if (!selectedAgent.IsPlayer() || Blocks(agent))
                {
                    Blocked.Add(agent.CurrentNode);
                    agent.CurrentNode.BlockNode(true);
                }
                else NotBlocked.Add(agent.CurrentNode);
            }
        }

        protected override void ClearCache()
        {
            Blocked.Clear();
            NotBlocked.Clear();
        }

        private bool Blocks(CharacterInstance selectedAgent, Node target, CharacterInstance agent)
        {
            // The target check comes first, so even a passable agent blocks when it stands on the
            // target.
            if (agent.CurrentNode == target || !selectedAgent.IsPlayer()) return true;
            return Blocks(agent);
        }

        private bool Blocks(CharacterInstance agent)
        {
            // Blocks when the agent has none of the go-through abilities, or when it has solid
            // light even though it has one.
            if (!agent.HasAnyAbility(_goThroughAbilities) || agent.HasStatus(_solidLight)) return true;
            return false;
        }
    }
}
