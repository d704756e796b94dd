/*
 * Finds the target of a directional physical-ammo attack. It walks the range nodes in the attack's
 * direction and stops at the first node from whose cached candidates the area computer manages to
 * set a target. It resets the attack's targets and area first. It asks HitsComputer only whether
 * the attack hits more than once.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "PhysicalAmmoComputer", menuName = "ValleLia/TacticMap/Attack/PhysicalAmmoComputer")]
    public class PhysicalAmmoComputer : AttackComputer
    {
        [SerializeField]
        private AoeComputer _aoeComputer;
        [SerializeField]
        private Ability _physicalAmmo;
        [SerializeField]
        private HitsComputer _hitsComputer;

        protected override void Compute(AttackContext attack)
        {
            // With no direction or no physical ammo ability the attack's contexts are left
            // untouched.
            if (attack.Direction == EDirection.None || !attack.HasAbility(_physicalAmmo))
                return;

            attack.TargetsContext.Reset();
            attack.AoeContext.Reset();
            Node pivot = attack.Pivot;
            bool multiHit = _hitsComputer.HasMultiHit(attack);
            bool shouldAddNodes = true;
            using (PoolableList<Node> scope = PoolableList<Node>.Pool())
            {
                // FillNodes orders the nodes along the direction; the Contains check then drops
                // any outside the range context's node set.
                attack.RangeContext.FillNodes(scope.List, attack.Direction);
                foreach (Node node in scope.List)
                {
                    if (!attack.RangeContext.Nodes.Contains(node))
                        continue;

                    TacticMapGraph graph = attack.Graph;
                    // Cancel if encounter a destructible on a semi-obstacle that is not the attack pivot
                    if (graph.TryFindPropModule(node, out Destructible destructible) && graph.TryFindPropModule(node, out Obstacle obstacle) && obstacle.IsSemiObstacle && node != pivot)
                        continue;

                    _aoeComputer.ComputeAndCacheCandidates(attack, node);

                    // Nodes are added to the area up to and including the first node with a
                    // target. If TrySetTargetFromCache declines it, later nodes are still examined
                    // but no longer added.
                    if (shouldAddNodes)
                        attack.AoeContext.Nodes.Add(node);

                    if (_aoeComputer.HasTarget)
                    {
                        if (_aoeComputer.TrySetTargetFromCache(attack, multiHit))
                            return;

                        shouldAddNodes = false;
                    }
                }
            }
        }
    }
}
