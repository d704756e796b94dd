/*
 * Offers a free reaction attack from a player unit that holds the free-fire ability whenever a
 * player-party attacker with any status hits enemies. The enemy hits of the original attack are
 * turned into nodes. The first party unit, in the order of Instances, that has a best attack in
 * range of those nodes supplies the sync action.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "FreeFireStatusComputer", menuName = "ValleLia/TacticMap/SynchronisationComputer/FreeFireStatusComputer")]
    internal class FreeFireStatusComputer : SynchronizationBaseComputer
    {
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private Abilities.Ability _freeFire;

        /// <summary>
        /// Only player-party attackers trigger a reaction; the first unit that yields an attack
        /// ends the scan.
        /// </summary>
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
        /// The ability and status checks are made per unit. The status check reads the original
        /// attacker, so it gives the same result for every unit.
        /// </summary>
        private bool TryGetAttack(SynchronizationContext context, CharacterInstance playerUnit, out AttackContext attack)
        {
            AttackContext originalAttack = context.Attack;
            attack = null;

            // Can't react with a unit that is already in the attack as an attacker, even if they aren't the main one
            if (context.IsAlreadyAttacker(playerUnit) ||
                !playerUnit.HasAbility(_freeFire) ||
                !originalAttack.Attacker.HasAnyStatus())
            {
                return false;
            }

            using TargetList targets = TargetList.Get();
            using PoolableList<Node> attackNodes = PoolableList<Node>.Pool();

            SynchronizationHelper.FillTargetEnemyHit(targets, originalAttack, _playerParty);
            SynchronizationHelper.FillTargetNodes(attackNodes.List, targets, originalAttack.Graph);

            // With no enemy hit there is no reaction and no range search; a found attack is made
            // free.
            if (targets.Count > 0 && SynchronizationHelper.TryGetBestAttackInRange(context, attackNodes.List, playerUnit, out attack))
            {
                attack.SetCost(0);
                return true;
            }

            return false;
        }
    }
}
