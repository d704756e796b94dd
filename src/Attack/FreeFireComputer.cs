/*
 * Builds a free reaction attack for a player unit when a player-party attacker holding the
 * synchronization ability hits enemies. The enemy hits of the original attack give a set of struck
 * nodes. Enemy units and the boss that line up with one of those nodes, without being struck
 * themselves, become the candidate targets. The first party unit that can reach one of their nodes
 * supplies the attack. Pooled lists carry nodes and units between the steps and are disposed when
 * each method exits.
 */
using System.Collections.Generic;
using Rentetor.Attributes;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "FreeFireComputer", menuName = "ValleLia/TacticMap/SynchronisationComputer/FreeFireComputer")]
    internal class FreeFireComputer : SynchronizationBaseComputer
    {
        /// <summary>
        /// Party whose members may react; it is also passed to the helper that gathers the original
        /// attack's enemy hits.
        /// </summary>
        [SerializeField] private CharacterParty _playerParty;
        /// <summary>
        /// Units of this party are scanned for alignment with the struck nodes.
        /// </summary>
        [SerializeField] private CharacterParty _enemyParty;
        /// <summary>
        /// Ability the original attacker must hold; the reacting unit is not checked for it.
        /// </summary>
        [SerializeField] private Abilities.Ability _synchronization;

        /// <summary>
        /// Stops at once unless the attacker is in the player party and has the ability. Otherwise
        /// party members are tried in the order of Instances, and the first one that yields an
        /// attack wins, wrapped as a sync action for this computer.
        /// </summary>
        protected override bool TryGetAttack(SynchronizationContext context, out SSyncAction sync)
        {
            if (!_playerParty.IsInParty(context.Attack.Attacker) || !context.Attack.Attacker.HasAbility(_synchronization))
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
        /// Returns false with a null attack when the unit is already attacking, when the original
        /// attack hit no enemy, or when no best attack fits on the aligned targets' nodes.
        /// </summary>
        private bool TryGetAttack(SynchronizationContext context, CharacterInstance playerUnit, out AttackContext attack)
        {
            AttackContext originalAttack = context.Attack;
            attack = null;

            // Can't react with a unit that is already in the attack as an attacker, even if they aren't the main one
            if (context.IsAlreadyAttacker(playerUnit))
            {
                return false;
            }

            using TargetList targets = TargetList.Get();
            using PoolableList<Node> attackNodes = PoolableList<Node>.Pool();
            using PoolableList<CharacterInstance> alignedUnits = PoolableList<CharacterInstance>.Pool();
            using PoolableList<Node> playerUnitNodes = PoolableList<Node>.Pool();

            SynchronizationHelper.FillTargetEnemyHit(targets, originalAttack, _playerParty);
            SynchronizationHelper.FillTargetNodes(attackNodes.List, targets, originalAttack.Graph);

            // Candidates come from the enemy party's units; bossAligned tells whether the boss is
            // added as well.
            FillAlignedCharacter(alignedUnits.List, originalAttack, attackNodes.List, _enemyParty, out bool bossAligned);
            // The reacting unit aims at the aligned units' nodes, not at the struck nodes
            // themselves.
            FillTargetNodes(originalAttack.Graph, playerUnitNodes.List, alignedUnits.List, bossAligned);

            if (targets.Count > 0 && SynchronizationHelper.TryGetBestAttackInRange(context, playerUnitNodes.List, playerUnit, out attack))
            {
                // A found reaction is free: its cost is set to zero.
                attack.SetCost(0);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds each unit of party that sits on none of targetnodes but has a node aligned with one
        /// of them. For each struck node only the first aligned unit node is tested, and
        /// DirectionFromNotAligned must give a direction other than VOID for it. One match adds the
        /// unit and ends its scan, so no unit is added twice.
        /// </summary>
        private void FillAlignedCharacter(List<CharacterInstance> list, AttackContext attack, List<Node> targetnodes, CharacterParty party, out bool bossAligned)
        {
            using PoolableList<Node> nodes = PoolableList<Node>.Pool();

            bossAligned = IsBossTargetted(attack, targetnodes);

            foreach (CharacterInstance unit in party.Instances)
            {
                // Cleared per unit so each unit's nodes are tested alone.
                nodes.List.Clear();
                FillUnitNodes(unit, attack.Graph, nodes.List);
                // A unit whose nodes include a struck node is skipped rather than counted as
                // aligned.
                if (targetnodes.ContainsAny(nodes.List))
                {
                    continue;
                }

                foreach (Node targetnode in targetnodes)
                {
                    Node node = null;
                    foreach (Node n in nodes.List)
                    {
                        if (n.IsAligned(targetnode))
                        {
                            node = n;
                            break;
                        }
                    }

                    if (node != null && node.DirectionFromNotAligned(targetnode) != EDirection.VOID)
                    {
                        list.Add(unit);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Every struck node is examined: the boss counts as aligned when any of them lines up with
        /// it. An empty node list gives false.
        /// </summary>
        private bool IsBossTargetted(AttackContext attack, List<Node> targetnodes)
        {
            // No boss on the graph means there is nothing to align.
            if (attack.Graph.Boss.IsNull())
            {
                return false;
            }
            
            using PoolableList<Node> bossNodes = PoolableList<Node>.Pool();

            attack.Graph.Boss.FillNodes(attack.Graph, bossNodes.List);

            // A boss that is itself struck does not count as aligned.
            if (targetnodes.ContainsAny(bossNodes.List))
            {
                return false;
            }

            foreach (var targetnode in targetnodes)
            {
                Node node = null;
                foreach (Node n in bossNodes.List)
                {
                    if (n.IsAligned(targetnode))
                    {
                        node = n;
                        break;
                    }
                }

                if (node != null && node.DirectionFromNotAligned(targetnode) != EDirection.VOID)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A unit standing on a tower contributes every node of the tower; otherwise it contributes
        /// only its current node. Null entries and nodes already in the list are not added, so
        /// several calls can share one list. A null unit or graph adds nothing.
        /// </summary>
        private void FillUnitNodes(CharacterInstance unit, TacticMapGraph graph, List<Node> unitNodes)
        {
            if (unit.IsNull() || graph == null)
            {
                return;
            }
            
            if (graph.TryFindPropModule(unit.CurrentNode, out Tower tower))
            {
                unitNodes.AddRangeNotNullNoDuplicate(tower.Nodes);
            }
            else
            {
                unitNodes.AddNotNullNoDuplicate(unit.CurrentNode);
            }
        }

        /// <summary>
        /// Appends the nodes of every aligned unit, then the boss nodes when bossAligned is set,
        /// into one list for the range search.
        /// </summary>
        private void FillTargetNodes(TacticMapGraph graph, List<Node> nodes, List<CharacterInstance> units, bool bossAligned)
        {
            foreach (CharacterInstance unit in units)
            {
                FillUnitNodes(unit, graph, nodes);
            }

            if (bossAligned)
            {
                graph.Boss.FillNodes(graph, nodes);
            }
        }
    }
}
