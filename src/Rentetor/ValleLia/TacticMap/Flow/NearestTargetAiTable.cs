using System.Collections;
using System.Collections.Generic;
using Rentetor.Tools;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Path;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    /// <summary>
    /// The plain enemy behaviour: attack a target from where it stands if it can; otherwise walk, within its range,
    /// to the reachable cell from which it can attack (the nearest such cell), or else to the cell nearest a target.
    /// Targets are the context's player nodes.
    /// </summary>
    [CreateAssetMenu(fileName = "NearestTargetAiTable", menuName = "ValleLia/TacticMap/Ai/NearestTargetAiTable")]
    public class NearestTargetAiTable : AbstractAiTable
    {
        [SerializeField] private AttackFactory _attackFactory;
        [SerializeField] private PathFactory _pathFactory;
        [SerializeField] private UnitsRangeCache _unitsRangeCache;

        /// <summary>
        /// The best attack from the agent's node: the one that hits the most actual targets, the first found on a tie.
        /// </summary>
        public override IEnumerator ComputeAttack(AiExecutionContext context)
        {
            context.attack = FindAttack(context, context.agent.CurrentNode);
            yield break;
        }

        /// <summary>
        /// No path when the agent can already attack; otherwise a path to the best reachable cell (see the class).
        /// </summary>
        public override IEnumerator ComputePath(AiExecutionContext context)
        {
            CharacterInstance agent = context.agent;
            Node origin = agent.CurrentNode;
            if (origin == null || context.playerNodes.Count == 0 || !_unitsRangeCache.TryGetRange(agent, out UnitRange range))
            {
                yield break;
            }

            if (CanAttackFrom(context, origin))
            {
                yield break;
            }

            Node best = null;
            bool bestAttacks = false;
            int bestDistance = int.MaxValue;
            foreach (Node node in range.moveNodes)
            {
                if (node == origin || !range.HasValidPathTo(node))
                {
                    continue;
                }

                bool attacks = CanAttackFrom(context, node);
                int distance = attacks ? origin.Distance(node) : DistanceToTargets(context, node);
                if (attacks && !bestAttacks || attacks == bestAttacks && distance < bestDistance)
                {
                    best = node;
                    bestAttacks = attacks;
                    bestDistance = distance;
                }
            }

            // Walking only when it gets the agent closer, or in reach of a target.
            if (best != null && (bestAttacks || bestDistance < DistanceToTargets(context, origin)))
            {
                context.path = _pathFactory.CreatePath(context.tacticMap, agent, best);
            }
        }

        private AttackContext FindAttack(AiExecutionContext context, Node origin)
        {
            AttackContext best = null;
            int bestTargets = 0;
            foreach (Node target in context.playerNodes)
            {
                AttackContext attack = _attackFactory.CreateAttack(context.tacticMap, context.agent, origin, target);
                int targets = IsValid(context, attack) ? attack.TargetsContext.GetTargetsCount(TargetsContext.ETargetFilter.ActualOnly) : 0;
                if (targets > bestTargets)
                {
                    StaticPooler.Free(best);
                    best = attack;
                    bestTargets = targets;
                }
                else
                {
                    StaticPooler.Free(attack);
                }
            }

            return best;
        }

        private bool CanAttackFrom(AiExecutionContext context, Node origin)
        {
            AttackContext attack = FindAttack(context, origin);
            StaticPooler.Free(attack);
            return attack != null;
        }

        private static bool IsValid(AiExecutionContext context, AttackContext attack)
        {
            return attack != null && attack.CanValidate() && context.agent.CanAttack(attack)
                   && attack.TargetsContext.GetTargetsCount(TargetsContext.ETargetFilter.ActualOnly) > 0;
        }

        private static int DistanceToTargets(AiExecutionContext context, Node node)
        {
            int nearest = int.MaxValue;
            foreach (Node target in context.playerNodes)
            {
                nearest = Mathf.Min(nearest, node.Distance(target));
            }

            return nearest;
        }
    }
}
