/*
 * Offers a free reaction attack from a player unit holding the synchronization ability when a
 * player-party attacker hits enemies. A unit whose equipped weapon belongs to an excluded weapon
 * system cannot react. The nodes of the original attack's enemy hits form the search area. The
 * first party unit, in the order of Instances, with a best attack in range supplies the sync
 * action.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "SynchronizationComputer", menuName = "ValleLia/TacticMap/SynchronisationComputer/SynchronizationComputer")]
    internal class SynchronizationComputer : SynchronizationBaseComputer
    {
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private Abilities.Ability _synchronization;
        /// <summary>
        /// Weapon systems that bar a unit from reacting.
        /// </summary>
        [SerializeField] private List<WeaponSystem> _invalidSystems;

        protected override bool TryGetAttack(SynchronizationContext context, out SSyncAction sync)
        {
            if (!_playerParty.IsInParty(context.Attack.Attacker))
            {
                sync = default;
                return false;
            }

            foreach (CharacterInstance unit in _playerParty.Instances)
            {
                if (TryGetAttack(context, unit, out AttackContext attack))
                {
                    sync = GetSynchronizedAttack(attack);
                    return true;
                }
            }

            sync = default;
            return false;
        }

        /// <summary>
        /// Returns false for a unit already attacking, one lacking the ability, or one carrying an
        /// excluded weapon; otherwise a found attack is made free.
        /// </summary>
        private bool TryGetAttack(SynchronizationContext context, CharacterInstance playerUnit, out AttackContext attack)
        {
            AttackContext originalAttack = context.Attack;
            attack = null;

            // Can't react with a unit that is already in the attack as an attacker, even if they aren't the main one
            if (context.IsAlreadyAttacker(playerUnit) ||
                !playerUnit.HasAbility(_synchronization) ||
                playerUnit.EquippedWeapon.Sheet.MatchWeaponSystem(_invalidSystems))
            {
                return false;
            }

            using TargetList targets = TargetList.Get();
            using PoolableList<Node> attackNodes = PoolableList<Node>.Pool();

            SynchronizationHelper.FillTargetEnemyHit(targets, originalAttack, _playerParty);
            SynchronizationHelper.FillTargetNodes(attackNodes.List, targets, originalAttack.Graph);

            // With no enemy hit the range search is skipped.
            if (targets.Count > 0 && SynchronizationHelper.TryGetBestAttackInRange(context, attackNodes.List, playerUnit, out attack))
            {
                attack.SetCost(0);
                return true;
            }

            return false;
        }
    }
}
