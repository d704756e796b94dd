/*
 * Builds a free special-action reaction for a player unit with the ability when a player-party
 * attacker hits enemies. The unit's area, cut down to nodes at its own elevation, must hold at
 * least a set number of living non-party units or the boss. It must also overlap the nodes of the
 * original attack's enemy hits. The unit then has a configured weapon equipped, its special action
 * is prepared, and the best attack inside the overlap is searched. The preparation and the
 * previous weapon are undone before the sync action, carrying the special-action context and the
 * weapon used, is returned.
 */
using System.Collections.Generic;
using Rentetor.Attributes;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Weapons;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;
using UnityEngine;
using Values;
using Rentetor.Tools.Extensions;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "SurgicalStrikeComputer", menuName = "ValleLia/TacticMap/SynchronisationComputer/SurgicalStrikeComputer")]
    internal class SurgicalStrikeComputer : SynchronizationBaseComputer
    {
        [SerializeField] private EquipWeapon _equip;
        /// <summary>
        /// Area shape laid from the unit's node and facing; it gives both the surrounded count and
        /// the reachable nodes.
        /// </summary>
        [SerializeField, SubassetDrawer(AssetName = ".aoe")] private AoEPatron _surroundedAoE;
        /// <summary>
        /// Default 2: one enemy in the area fails the check, two pass.
        /// </summary>
        [SerializeField] private IntValueRef _minSurroundedEnnemies = new(2);
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private Abilities.Ability _ability;
        [SerializeField] private WeaponSystem _weaponSystem;
        /// <summary>
        /// Checked in list order; the first action the unit has is used.
        /// </summary>
        [SerializeField] private List<SpecialActionProxy> _specialActions;

        /// <summary>
        /// The sync action comes straight from the per-unit method, because building it needs the
        /// special-action context.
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
                if (TryGetAttack(context, unit, out sync))
                {
                    return true;
                }
            }

            sync = default;
            return false;
        }
        
        private bool TryGetAttack(SynchronizationContext context, CharacterInstance playerUnit, out SSyncAction sync)
        {
            AttackContext originalAttack = context.Attack;
            TacticMapGraph graph = originalAttack.Graph;
            sync = default;

            // Can't react with a unit that is already in the attack as an attacker, even if they aren't the main one
            if (context.IsAlreadyAttacker(playerUnit) || !playerUnit.HasAbility(_ability))
            {
                return false;
            }
            
            using PoolableList<Node> rangeNodes = PoolableList<Node>.Pool();
            using PoolableList<Node> targetNodes = PoolableList<Node>.Pool();
            using PoolableList<Node> intersection = PoolableList<Node>.Pool();
            using TargetList targets = TargetList.Get();

            FillSynchroRange(graph, playerUnit, rangeNodes.List);
            // The count runs first, so hit nodes and equipment are touched only for a surrounded
            // unit.
            if (CountSurroundedEnnemis(graph, rangeNodes.List) < _minSurroundedEnnemies)
            {
                return false;
            }
            
            SynchronizationHelper.FillTargetEnemyHit(targets, originalAttack, _playerParty);
            SynchronizationHelper.FillTargetNodes(targetNodes.List, targets, originalAttack.Graph);

            // Works on a copy so the range list stays intact; only range nodes that are also hit
            // nodes remain.
            intersection.List.AddRange(rangeNodes.List);
            intersection.List.IntersectWith(targetNodes.List);
            if (intersection.List.Count <= 0)
            {
                return false;
            }

            if (!TryGetSpecialAction(graph, playerUnit, out SAContext saContext))
            {
                return false;
            }

            // Saved so the unit gets its own weapon back after the search.
            WeaponInstance previousWeapon = playerUnit.EquippedWeapon;
            if (!_equip.TryEquip(playerUnit, _weaponSystem))
            {
                return false;
            }

            // Read right after equipping: this is the weapon the reaction uses, stored on the sync
            // action after the restore.
            WeaponInstance equippedWeapon = playerUnit.EquippedWeapon;

            // Preparation runs before the search so the search sees the prepared state; Foreach
            // runs through the sequence Prepare returns.
            PrepareSpecialAction(saContext);

            bool foundAttack = SynchronizationHelper.TryGetBestAttackInRange(context, intersection.List, playerUnit, out AttackContext attack);

            CleanSpecialAction(saContext);
            // Cleanup and restore run whether or not an attack was found.
            _equip.Equip(playerUnit, previousWeapon);

            if (!foundAttack)
            {
                return false;
            }

            attack.SetCost(0);
            // The special action targets the attack's pivot and has no second target.
            saContext.targetNode = attack.Pivot;
            saContext.secondTarget = null;
            sync = GetSSynchronizedSpecialAction(attack, saContext);
            sync.WeaponInstance = equippedWeapon;
            return true;
        }

        /// <summary>
        /// Builds a context with the graph, no view and the unit as user, or gives null when the
        /// unit has none of the configured actions.
        /// </summary>
        private bool TryGetSpecialAction(TacticMapGraph graph, CharacterInstance unit, out SAContext saContext)
        {
            foreach (var action in _specialActions)
            {
                if (unit.HasSpecialAction(action))
                {
                    saContext = new()
                    {
                        tacticMap = graph,
                        view = null
                    };

                    saContext.SetUser(unit);
                    saContext.selectedSpecialAction = action;
                    return true;
                }
            }

            saContext = null;
            return false;
        }

        private void PrepareSpecialAction(SAContext saContext)
        {
            saContext.selectedSpecialAction.Prepare(saContext).Foreach();
        }

        private void CleanSpecialAction(SAContext saContext)
        {
            saContext.selectedSpecialAction.CleanPrepare(saContext).Foreach();
        }

        private void FillSynchroRange(TacticMapGraph graph, CharacterInstance playerUnit, List<Node> rangeNodes)
        {
            Node attackNode = playerUnit.CurrentNode;
            EDirection dir = playerUnit.CurrentDirection;
            graph.FillAoeNodes(_surroundedAoE, attackNode, dir, rangeNodes);
            // Nodes at another elevation are dropped from the area.
            KeepOnlySameElevationNodes(attackNode.Elevation(), rangeNodes);
        }

        private void KeepOnlySameElevationNodes(int elevation, List<Node> nodes)
        {
            // Goes backwards so RemoveAt keeps the remaining indices valid.
            for (int i = nodes.Count - 1; i >= 0; i--)
            {
                if (nodes[i].Elevation() != elevation)
                {
                    nodes.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Counts the boss once if any of its nodes is in range. Each living agent outside the
        /// player party counts once: by any tower node when it stands in a tower, otherwise by its
        /// current node. Example: the boss plus one such enemy in range gives 2.
        /// </summary>
        private int CountSurroundedEnnemis(TacticMapGraph graph, List<Node> rangeNodes)
        {
            BossInstance boss = graph.Boss;

            int count = 0;

            if (boss.IsNotNull())
            {
                using var nodes = PoolableList<Node>.Pool();

                boss.FillNodes(graph, nodes.List);
                if (rangeNodes.AnyIntersectionWith(nodes.List))
                {
                    count++;
                }
            }

            foreach (var enemy in graph.Agents)
            {
                if (!enemy.Alive || _playerParty.IsInParty(enemy))
                {
                    continue;
                }

                if (graph.IsTower(enemy, out Props.Tower tower))
                {
                    if (rangeNodes.AnyIntersectionWith(tower.Nodes))
                    {
                        count++;
                    }
                    continue;
                }

                if (rangeNodes.Contains(enemy.CurrentNode))
                {
                    count++;
                }
            }

            return count;
        }
    }
}
