/*
 * For an enemy's path, cuts the path short at the first node covered by a vigilant player unit,
 * unless that node is part of a jump-over. Covered nodes are found by building the unit's attack
 * toward the neighbour in its facing direction, limiting the range to that direction, and
 * gathering the area of effect for each node in range. GetUnitsWithVigilance and
 * FillNodesInVigilance are also used by the post-processor to test the target node. PostProcess
 * edits the path in place and returns false.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "VigilancePathPreProcessor", menuName = "ValleLia/" + nameof(TacticMap) + "/PathPostProcess/VigilancePathPreProcessor")]
    public class VigilancePathPreProcessor : PathPostProcessor
    {
        [SerializeField]
        private CharacterParty _playerParty;
        [SerializeField]
        private Status _vigilance;
        [SerializeField]
        private AttackFactory _factory;
        /// <summary>
        /// Returns a new pooled list, possibly empty, which the caller must free.
        /// </summary>
        public PoolableList<CharacterInstance> GetUnitsWithVigilance()
        {
            PoolableList<CharacterInstance> vigilanceUnits = PoolableList<CharacterInstance>.Pool();
            foreach (CharacterInstance c in _playerParty.Instances)
            {
                if (c.HasStatus(_vigilance))
                {
                    vigilanceUnits.List.Add(c);
                }
            }
            return vigilanceUnits;
        }
        public void FillNodesInVigilance(TacticMapGraph tacticMap, CharacterInstance unit, List<Node> nodesInVigilance, bool includeExtend)
        {
            FillNodesInVigilance(tacticMap, unit, unit.CurrentDirection, nodesInVigilance, includeExtend);
        }
        /// <summary>
        /// If there is no neighbour in the given direction, the unit's own node becomes the target.
        /// The first attack's range is limited to that direction, and the same range context is
        /// reused for the per-node attacks. The target node's area comes from the first attack and
        /// the node is removed from the range list, so it is not built twice. Extends are cleared
        /// unless includeExtend is set, and nodes are appended without nulls or duplicates.
        /// </summary>
        public void FillNodesInVigilance(TacticMapGraph tacticMap, CharacterInstance unit, EDirection direction, List<Node> nodesInVigilance, bool includeExtend)
        {
            Node targetNode = tacticMap.Neighbour(unit.CurrentNode, direction);
            targetNode = targetNode ?? unit.CurrentNode;
            using (PoolableList<Node>.Pool(out var nodesInAoe))
            using (AttackContext heavyMachineGunAttack = _factory.CreateAttack(tacticMap, unit, unit.CurrentNode, targetNode))
            {
                var rangeContext = heavyMachineGunAttack.RangeContext;
                rangeContext.ClearOtherDirections(direction);
                heavyMachineGunAttack.FillNodesInRange(nodesInAoe);
                if (nodesInAoe.TryRemove(targetNode))
                {
                    if (!includeExtend)
                        heavyMachineGunAttack.ClearExtends();
                    nodesInVigilance.AddRangeNotNullNoDuplicate(heavyMachineGunAttack.AoeContext.Nodes);
                }
                foreach (Node node in nodesInAoe)
                {
                    using (AttackContext attack = _factory.CreateAttack(rangeContext, tacticMap, unit, unit.CurrentNode, node))
                    {
                        if (!includeExtend)
                            attack.ClearExtends();
                        nodesInVigilance.AddRangeNotNullNoDuplicate(attack.AoeContext.Nodes);
                    }
                }
            }
        }
        protected override bool PostProcess(PathContext path, out System.Collections.IEnumerator postProcess)
        {
            postProcess = null;
            if (!path.Owner.IsEnemy())
                return false;
            using (var units = GetUnitsWithVigilance())
            using (var nodesInVigilance = GetNodesInVigilance(path.Graph, units.List))
            {
                // Walks from the start of the path, so the earliest covered node wins.
                foreach (Node node in path.path.Nodes)
                {
                    if (TryInterruptPathAtNode(nodesInVigilance.List, path, node))
                        break;
                }
            }
            return false;
        }

        private PoolableList<Node> GetNodesInVigilance(TacticMapGraph tacticMap, List<CharacterInstance> units)
        {
            PoolableList<Node> nodesInVigilance = PoolableList<Node>.Pool();
            foreach (CharacterInstance unit in units)
                FillNodesInVigilance(tacticMap, unit, nodesInVigilance.List, false);
            return nodesInVigilance;
        }

        /// <summary>
        /// Pops nodes until Target equals the covered node, so movement ends on the first watched
        /// node; popping also stops if the path empties. A node inside a jump-over, found by its
        /// first index, returns false and the caller moves on to the next node.
        /// </summary>
        private bool TryInterruptPathAtNode(List<Node> nodesInVigilance, PathContext path, Node node)
        {
            if (nodesInVigilance.Contains(node) && !path.HasJumpOver(path.path.Nodes.IndexOf(node), out _, out _))
            {
                while (path.Target != node && path.path.Nodes.Count > 0)
                    path.Pop();
                return true;
            }
            return false;
        }
    }
}
