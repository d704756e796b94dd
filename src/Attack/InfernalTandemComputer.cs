/*
 * Finds a free reaction attack for a player unit that holds the synchronization ability and stands
 * in line with a player-party attacker. The original attack's enemy hits are kept only where a
 * target node lines up with both the attacker's origin and the reacting unit. The first party
 * unit, in the order of Instances, with a best attack in range of the remaining nodes supplies the
 * sync action.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "InfernalTandemComputer", menuName = "ValleLia/TacticMap/SynchronisationComputer/InfernalTandemComputer")]
    internal class InfernalTandemComputer : SynchronizationBaseComputer
    {
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private Abilities.Ability _synchronization;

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
        /// Returns false for a unit outside the party, one already attacking, one without the
        /// ability, or one not aligned with the attack origin.
        /// </summary>
        private bool TryGetAttack(SynchronizationContext context, CharacterInstance playerUnit, out AttackContext attack)
        {
            AttackContext originalAttack = context.Attack;
            TacticMapGraph tacticMap = context.Attack?.Graph;
            attack = null;

            // Can't react with a unit that is already in the attack as an attacker, even if they aren't the main one
            if (!_playerParty.IsInParty(playerUnit) ||
                context.IsAlreadyAttacker(playerUnit) ||
                !playerUnit.HasAbility(_synchronization))
            {
                return false;
            }

            Node unitNode = playerUnit.CurrentNode;
            // Origin of the original attack, used as the attacker's position in every alignment
            // test.
            Node attackerNode = context.Attack.Origin;

            // A unit must be aligned with the attacker to be able to react with them
            if (!unitNode.IsAligned(attackerNode))
            {
                return false;
            }

            using TargetList targets = TargetList.Get();
            using PoolableList<Node> attackNodeList = PoolableList<Node>.Pool();

            SynchronizationHelper.FillTargetEnemyHit(targets, originalAttack, _playerParty);

            // Walks backwards so RemoveAt does not shift entries still to be checked.
            for (int i = targets.Count - 1; i >= 0; i--)
            {
                if (!AreAligned(tacticMap, attackerNode, targets[i], unitNode))
                {
                    targets.RemoveAt(i);
                }
            }

            // Nodes are taken only from the targets that survived the filter.
            SynchronizationHelper.FillTargetNodes(attackNodeList.List, targets, originalAttack.Graph);

            if (targets.Count > 0 && SynchronizationHelper.TryGetBestAttackInRange(context, attackNodeList.List, playerUnit, out attack))
            {
                attack.SetCost(0);
                return true;
            }

            return false;
        }

        /// <summary>
        /// True when any node of the target passes Node.AreAligned together with the attacker node
        /// and the unit node. A target with no nodes gives false.
        /// </summary>
        private bool AreAligned(TacticMapGraph tacticMap, Node attackerNode, Target target, Node unitNode)
        {
            using PoolableList<Node> targetNodes = PoolableList<Node>.Pool();
            target.FillNodes(targetNodes.List, tacticMap);

            foreach (Node targetNode in targetNodes.List)
            {
                if (Node.AreAligned(attackerNode, targetNode, unitNode))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
