/*
 * For attacks that carry the physical-ammo ability, paints a bullet-path sprite along the range
 * nodes in the attack direction. The path stops at the node of the last hit, inclusive. If that
 * hit has no target in range, the whole range is painted; if there are no hits, nothing is
 * painted.
 */
namespace Rentetor.ValleLia.TacticMap
{
    using System.Collections.Generic;
    using UnityEngine;
    using Rentetor.ValleLia.Abilities;
    using Rentetor.ValleLia.Pathfinding;
    using Rentetor.ValleLia.TacticMap.Attack;
    using Rentetor.Tools;

    [AddComponentMenu("ValleLia/TacticMap/View/PhysicalAmmoView")]
    internal class PhysicalAmmoView : AttackView
    {
        [SerializeField] private Ability _physicalAmmo;
        [SerializeField] private Sprite _bulletPath;

        internal override void DrawAttack(AttackContext attack)
        {
            if (!IsPhysicalAmmoAttack(attack)) return;

            using (var pathNodes = PoolableList<Node>.Pool())
            {
                FillBulletPath(attack, pathNodes.List);

                foreach (var node in pathNodes.List)
                {
                    Draw(node, _bulletPath, false, false);
                }
            }
        }

        private bool IsPhysicalAmmoAttack(AttackContext attack)
        {
            if (attack == null) return false;
            return attack.HasAbility(_physicalAmmo);
        }

        private void FillBulletPath(AttackContext attack, List<Node> bulletPath)
        {
            var hits = attack.Hits;

            using (var rangeNodes = PoolableList<Node>.Pool())
            {
                attack.RangeContext.FillNodes(rangeNodes.List, attack.Direction);

                // With no hits, bulletPath stays empty even though the range was already filled.
                if (hits.IsNullOrEmpty())
                    return;

                // Only the last hit matters; it marks where the bullet stops.
                var lastHit = hits[hits.Count - 1];

                if (TryGetNode(lastHit, rangeNodes.List, out var hitNode) == false)
                {
                    bulletPath.AddRange(rangeNodes.List);
                    return;
                }

                // Range order comes from FillNodes. For a range A, B, C with the hit on B, the
                // path is A, B.
                foreach (var rangeNode in rangeNodes.List)
                {
                    bulletPath.Add(rangeNode);
                    if (rangeNode == hitNode)
                        return;
                }
            }
        }

        private bool TryGetNode(HitContext hit, List<Node> range, out Node hitNode)
        {
            // The first target whose node lies in the range decides the stop node.
            foreach (var target in hit.Targets)
            {
                hitNode = target.GetNode();

                if (range.Contains(hitNode))
                    return true;
            }

            hitNode = null;
            return false;
        }
    }
}
