/*
 * Finds a free follow-up attack for a party member with the deadeye ability after another party
 * member attacks. Only enemies hit by the base attack that already had one of the tracked statuses
 * before it count as targets. The party is walked in order and the first member whose range search
 * succeeds gets a zero-cost attack.
 */
using System.Collections.Generic;
using UnityEngine;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "DeadeyeComputer", menuName = "ValleLia/TacticMap/SynchronisationComputer/DeadeyeComputer")]
    internal class DeadeyeComputer : SynchronizationBaseComputer {
        
        [SerializeField] CharacterParty _playerParty = default;
        [SerializeField] Ability _deadeye = default;
        [SerializeField] List<WeaponSystem> _invalidSystems = default;

        protected override bool TryGetAttack(SynchronizationContext context, out SSyncAction sync) {
            // Syncs are only considered when the base attacker belongs to the player party.
            if (!_playerParty.IsInParty(context.Attack.Attacker)) {
                sync = default;
                return false;
            }

            foreach (CharacterInstance playerUnit in _playerParty.Instances) {
                if (TryGetAttack(context, playerUnit, out AttackContext attack)) {
                    sync = GetSynchronizedAttack(attack);
                    return true;
                }
            }

            sync = default;
            return false;
        }

        private bool TryGetAttack(SynchronizationContext context, CharacterInstance playerUnit, out AttackContext attack) {
            AttackContext baseAttack = context.Attack;
            attack = null;
            // A unit that is already attacking, lacks deadeye, or holds a weapon from an excluded
            // system is skipped before any pooled lists are taken.
            if (context.IsAlreadyAttacker(playerUnit) || !playerUnit.HasAbility(_deadeye) || playerUnit.EquippedWeapon.Sheet.MatchWeaponSystem(_invalidSystems)) 
                return false;

            using (PoolableList<Target>.Pool(out List<Target> targets))
            using (PoolableList<Node>.Pool(out List<Node> targetNodes)) {
                SynchronizationHelper.FillTargetEnemyHit(targets, baseAttack, _playerParty);
                // Deadeye only procs on targets that already had any of the statuses before the attack.
                for (int i = targets.Count - 1; i >= 0; i--)
                {
                    if (!baseAttack.HadAnyStatusesBeforeAttack(targets[i]))
                    {
                        targets.RemoveAt(i);
                    }
                }
                
                // Nodes are filled only after filtering, so removed targets contribute no
                // candidate nodes.
                SynchronizationHelper.FillTargetNodes(targetNodes, targets, baseAttack.Graph);

                //Get the best synchronization
                if (targets.Count > 0 && SynchronizationHelper.TryGetBestAttackInRange(context, targetNodes, playerUnit, out attack)) {
                    // The deadeye attack is free for the partner.
                    attack.SetCost(0);
                    return true;
                }
                return false;
            }
        }
    }
}
