using System.Collections.Generic;
using Rentetor.Tools;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Adrenaline;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.ValleLia.Weapons;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Damage
{
    /// <summary>
    /// Sets how much of a unit's damage is stopped, by type: cover (the cover prop the unit stands behind, or a
    /// shield soldier of its side whose zone holds its node, the larger of the two), the cover characteristic of a
    /// covered unit, and its adrenaline (while the adrenaline configuration makes adrenaline stop damage). Also
    /// tells which nodes are covered and which shield soldiers watch a node.
    /// </summary>
    [CreateAssetMenu(fileName = nameof(DamageReductionComputer), menuName = "ValleLia/TacticMap/Damage/" + nameof(DamageReductionComputer))]
    public class DamageReductionComputer : DamageComputer
    {
        [SerializeField] private AdrenalineConfiguration _adrenalineConfiguration;
        [Tooltip("Damage a covered unit stops on top of its cover.")]
        [SerializeField] private Characteristic _coverCharacteristic;

        [Header("Shield Soldier")]
        [SerializeField] private Ability _shieldSoldier;
        [Tooltip("The cells a shield soldier covers and watches, laid out from its node in its facing.")]
        [SerializeField] private AoEPatron _shieldSoldierZone;
        [SerializeField] private int _shieldSoldierDamageReduction = 1;

        protected override void Compute(DamageContext context)
        {
            Target target = context.CurrentTarget;
            CharacterInstance unit = target.GetCharacterTarget();
            if (unit.IsNull())
            {
                return;
            }

            int cover = target.Cover != null ? target.Cover.DamageReduction : 0;
            if (IsCoveredByShieldSoldier(context.TacticMap, unit))
            {
                cover = Mathf.Max(cover, _shieldSoldierDamageReduction);
            }
            context.SetDamageReduction(EDamageReductionType.Cover, cover);
            context.SetDamageReduction(EDamageReductionType.CoverCharacteristic,
                cover > 0 && _coverCharacteristic != null ? unit.GetCharacterValue(_coverCharacteristic) : 0);

            if (_adrenalineConfiguration != null && _adrenalineConfiguration.DamageReduction)
            {
                context.SetDamageReduction(EDamageReductionType.Adrenaline, Mathf.Max(0, unit.Adrenaline));
            }
        }

        #region Damage reduction

        /// <summary>
        /// The damage stopped on the target over the attack's hits.
        /// </summary>
        public int GetDamageReduction(AttackContext attack, Target target) =>
            attack.GetDamageReductionFor(target, EDamageReductionType.All);

        /// <summary>
        /// The damage the target's other reductions would have stopped over the attack's hits had it no adrenaline.
        /// </summary>
        public int GetDamageReductionWithoutAdrenaline(AttackContext attack, Target target)
        {
            const EDamageReductionType withoutAdrenaline = EDamageReductionType.All & ~EDamageReductionType.Adrenaline;
            int reduction = 0;
            foreach (HitContext hit in attack.Hits)
            {
                foreach (DamageContext damage in hit.Damages.Values)
                {
                    if (damage.CurrentTarget.Matches(target))
                    {
                        reduction += Mathf.Clamp(damage.GetDamageReductionUnclamped(withoutAdrenaline), 0, Mathf.Max(0, damage.DamageDone));
                    }
                }
            }
            return reduction;
        }

        #endregion

        #region Covered nodes

        /// <summary>
        /// The nodes of every cover prop and of every shield soldier zone, each once; the caller disposes the list.
        /// </summary>
        public PoolableList<Node> PoolAllCoveredNodes(TacticMapGraph graph, out List<Node> nodes)
        {
            var pooled = PoolableList<Node>.Pool(out nodes);
            if (graph == null)
            {
                return pooled;
            }

            using (graph.PoolPropModules(out List<Cover> covers))
            using (PoolableList<Node>.Pool(out var covered))
            {
                foreach (var cover in covers)
                {
                    cover.FillCoveredNodes(covered);
                }
                FillNodesCoveredByShieldSoldier(graph, covered);
                foreach (var node in covered)
                {
                    nodes.AddNotNullNoDuplicate(node);
                }
            }
            return pooled;
        }

        /// <summary>
        /// The nodes of the zones of the living shield soldiers, each once (none without a graph); the caller
        /// disposes the list.
        /// </summary>
        public PoolableList<Node> PoolNodesCoveredByShieldSoldier(TacticMapGraph graph, out List<Node> nodes)
        {
            var pooled = PoolableList<Node>.Pool(out nodes);
            FillNodesCoveredByShieldSoldier(graph, nodes);
            return pooled;
        }

        /// <summary>
        /// The living shield soldiers not of the unit's side whose zone holds the node; the caller disposes the list.
        /// </summary>
        public PoolableList<CharacterInstance> PoolShieldSoldiersVigilance(TacticMapGraph graph, Node node, CharacterInstance targetUnit,
            out List<CharacterInstance> shieldSoldiers)
        {
            var pooled = PoolableList<CharacterInstance>.Pool(out shieldSoldiers);
            if (graph == null || node == null)
            {
                return pooled;
            }

            using (PoolableList<Node>.Pool(out var zone))
            {
                foreach (var soldier in graph.Agents)
                {
                    if (!IsShieldSoldier(soldier) || soldier == targetUnit || graph.AreAllies(soldier, targetUnit))
                    {
                        continue;
                    }
                    zone.Clear();
                    FillZone(graph, soldier, zone);
                    if (zone.Contains(node))
                    {
                        shieldSoldiers.Add(soldier);
                    }
                }
            }
            return pooled;
        }

        private bool IsCoveredByShieldSoldier(TacticMapGraph graph, CharacterInstance unit)
        {
            if (graph == null || unit.CurrentNode == null)
            {
                return false;
            }

            using (PoolableList<Node>.Pool(out var zone))
            {
                foreach (var soldier in graph.Agents)
                {
                    if (!IsShieldSoldier(soldier) || !graph.AreAllies(soldier, unit))
                    {
                        continue;
                    }
                    zone.Clear();
                    FillZone(graph, soldier, zone);
                    if (zone.Contains(unit.CurrentNode))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void FillNodesCoveredByShieldSoldier(TacticMapGraph graph, List<Node> nodes)
        {
            if (graph == null)
            {
                return;
            }
            foreach (var soldier in graph.Agents)
            {
                if (IsShieldSoldier(soldier))
                {
                    FillZone(graph, soldier, nodes);
                }
            }
        }

        private bool IsShieldSoldier(CharacterInstance unit) =>
            _shieldSoldier != null && unit.IsNotNull() && unit.Alive && unit.HasAbility(_shieldSoldier);

        private void FillZone(TacticMapGraph graph, CharacterInstance soldier, List<Node> nodes)
        {
            if (_shieldSoldierZone != null && soldier.CurrentNode != null)
            {
                _shieldSoldierZone.FillNodes(graph.NavigationGraph, soldier.CurrentNode, soldier.CurrentDirection, nodes);
            }
        }

        #endregion
    }
}
