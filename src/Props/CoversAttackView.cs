/*
 * Highlights every node that gives cover while an attack is being previewed, using the
 * shield-soldier sprite where a shield soldier provides the cover and the plain sprite elsewhere.
 * DrawAttack copies the drawn nodes into Cache, NeedsRedraw compares a fresh query against that
 * copy, and OnClear empties it so the next draw starts from nothing.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Props
{
    [AddComponentMenu("ValleLia/TacticMap/View/" + nameof(CoversAttackView))]
    internal class CoversAttackView : AttackView
    {
        [SerializeField] private Flow.TacticMapFlowManager _flow;
        [SerializeField] private Sprite _sprite;
        [SerializeField] private Sprite _shieldSoldierSprite;
        [SerializeField] private Damage.DamageReductionComputer _damageReduction;
        
        /// <summary>
        /// Pooled for the component's whole lifetime and released in OnDestroy.
        /// </summary>
        private PoolableList<Node> Cache { get; } = PoolableList<Node>.Pool();

        private void OnDestroy() => Cache.Free();

        protected override bool NeedsRedraw(AttackContext attack)
        {
            using (_damageReduction.PoolAllCoveredNodes(_flow.TacticMap, out List<Node> nodes))
                return !nodes.Identical(Cache.List);
        }

        internal override void DrawAttack(AttackContext attack)
        {
            TacticMapGraph graph = _flow?.TilemapGraph?.Graph;
            if (graph == null) return;
            using (_damageReduction.PoolAllCoveredNodes(graph, out List<Node> nodes))
            using (_damageReduction.PoolNodesCoveredByShieldSoldier(graph, out List<Node> shieldSoldierCovered))
            {
                // The pooled nodes list only lives inside the using block, so this copy is what
                // later redraw checks compare against.
                Cache.List.AddRangeNotNullNoDuplicate(nodes);
                
                foreach (Node node in nodes)
                {
                    Sprite sprite = shieldSoldierCovered.Contains(node) ? _shieldSoldierSprite : _sprite;
                    Draw(node, sprite, false, false);
                }
            }
        }

        protected override void OnClear() => Cache.List.Clear();
    }
}
