/*
 * Gives a free follow-up attack to the first party member with the first-blood ability when
 * another party member's attack hits enemies. The partner must have an action available and must
 * not hold a weapon from an excluded system. The best attack in range against the nodes of the hit
 * enemies is chosen, and its cost is set to zero.
 */
using System.Collections.Generic;
using UnityEngine;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "FirstBloodComputer", menuName = "ValleLia/TacticMap/SynchronisationComputer/FirstBloodComputer")]
    internal class FirstBloodComputer : SynchronizationBaseComputer {
        [SerializeField] CharacterParty _playerParty = default;
        [SerializeField] Ability _firstBlood = default;
        [SerializeField] List<WeaponSystem> _invalidSystems = default;

        protected override bool TryGetAttack(SynchronizationContext context, out SSyncAction sync) {
            // Attacks by units outside the player party never produce a first-blood sync.
            if (!_playerParty.IsInParty(context.Attack.Attacker)) {
                sync = default;
                return false;
            }

            // Party order is the priority order; the search stops at the first member that
            // succeeds.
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
            // Unlike the other ability checks, this one also requires the unit to still have an
            // action available.
            if (context.IsAlreadyAttacker(playerUnit) || !playerUnit.HasAbility(_firstBlood) || playerUnit.EquippedWeapon.Sheet.MatchWeaponSystem(_invalidSystems) || !playerUnit.HasAction()) 
                return false;

            using (TargetList target = TargetList.Get())
            using (PoolableList<Node>.Pool(out List<Node> targetNodes)) {
                // All enemies hit by the base attack become targets, with no status filtering.
                SynchronizationHelper.FillTargetEnemyHit(target, baseAttack, _playerParty);
                SynchronizationHelper.FillTargetNodes(targetNodes, target, baseAttack.Graph);

                //Get the best synchronization
                if (target.Count > 0 && SynchronizationHelper.TryGetBestAttackInRange(context, targetNodes, playerUnit, out attack)) {
                    attack.SetCost(0);
                    return true;
                }
                return false;
            }
        }
    }
}
