/*
 * Gives a free follow-up attack to the first party member that has the finisher ability and a
 * weapon of the configured system. This happens when another party member's attack hits enemies.
 * The targets are every enemy hit by the base attack, and the best attack in range against their
 * nodes is chosen.
 */
using System.Collections.Generic;
using UnityEngine;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "FinisherComputer", menuName = "ValleLia/TacticMap/SynchronisationComputer/FinisherComputer")]
    internal class FinisherComputer : SynchronizationBaseComputer {
        
        [SerializeField] CharacterParty _playerParty = default;

        [SerializeField] Ability _ability = default;

        [SerializeField] WeaponSystem _weaponSystem = default;

        protected override bool TryGetAttack(SynchronizationContext context, out SSyncAction sync) {
            // Only attacks by the player party can trigger a finisher.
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
            // A unit that is already attacking, lacks the ability, or whose equipped weapon does
            // not match the single configured system is rejected.
            if (context.IsAlreadyAttacker(playerUnit) || !playerUnit.HasAbility(_ability) || !playerUnit.EquippedWeaponMatchesSystem(_weaponSystem)) 
                return false;

            // Both the target list and the node list are pooled and returned when the block ends.
            using (TargetList target = TargetList.Get())
            using (PoolableList<Node>.Pool(out List<Node> targetNodes)) {
                SynchronizationHelper.FillTargetEnemyHit(target, baseAttack, _playerParty);
                SynchronizationHelper.FillTargetNodes(targetNodes, target, baseAttack.Graph);

                //Get the best synchronization
                if (target.Count > 0 && SynchronizationHelper.TryGetBestAttackInRange(context, targetNodes, playerUnit, out attack)) {
                    // The finisher attack is made free.
                    attack.SetCost(0);
                    return true;
                }
                return false;
            }
        }
    }
}
