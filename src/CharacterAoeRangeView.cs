/*
 * Paints the AoE range of the character on the hovered node, outside attack and special-action
 * modes and while no attack is previewed. An enemy's range is drawn alone. Otherwise, other agents
 * whose direction is locked are added, limited to their current facing. Nodes accumulate in a
 * cache that OnClear empties.
 */
namespace Rentetor.ValleLia.TacticMap {
    using System.Collections.Generic;
    using System.Linq;
    using Rentetor.ValleLia.Pathfinding;
    using Rentetor.ValleLia.TacticMap.Attack;
    using Rentetor.ValleLia.TacticMap.Flow;
    using Rentetor.ValleLia.TacticMap.Path;
    using Rentetor.Tools;
    using Rentetor.Tools.ValueTarget;
    using UnityEngine;
    
    [AddComponentMenu("ValleLia/TacticMap/View/CharacterAoeRangeView")]
    internal class CharacterAoeRangeView : SubGraphPainter {
        
        [SerializeField]
        private NodeReference _hoveredNode;
        [SerializeField]
        private BoolTarget _attackPreview;
        [SerializeField]
        private TacticMapFlowManager _flow;
        [SerializeField]
        private UnitsRangeCache _unitsRangeCache;
        [SerializeField]
        private PainterView _view;
        [SerializeField]
        private bool _showVirtualNodes = false;
        private List<Node> _cache;
        private List<Node> Cache => _cache ??= new List<Node>(500);
        private CharacterInstance Current;
        
        /// <summary>
        /// Redraws only when the hovered unit changes, including changes to or from none.
        /// </summary>
        protected override bool NeedsRedraw(Node target) => Current != GetUnit();
        
        internal override void FetchAndDraw() {
            if (Context.isSpecialAction || Context.isAttack) return;
            base.FetchAndDraw();
            
            Current = GetUnit();
            // If the hovered unit's direction is locked, only the part of its range in its current
            // direction is drawn.
            var lockedDirection = _unitsRangeCache.LockedDirection(Current);
            DrawUnitRange(Current, lockedDirection);
            
            if (Current.IsNotNull() && Current.IsEnemy()) {
                // Only draw the enemy range
                Draw();
            }
            else {
                if (_flow != null && _flow.TacticMap != null && _flow.TacticMap.Agents != null) {
                    // Draw any other aiming allied unit range in their current direction only
                    foreach (var ally in _flow.TacticMap.Agents) {
                        if (ally == Current) continue;
                        // Agents without a locked direction are skipped.
                        if (_unitsRangeCache.LockedDirection(ally)) DrawUnitRange(ally, true);
                    }
                }
                Draw();
            }
        }
        
        protected override void OnClear() {
            base.OnClear();
            Cache.Clear();
            Current = null;
        }
        
        private CharacterInstance GetUnit() {
            // While an attack is previewed, no unit is shown.
            if (_attackPreview.SafeGetValue(false)) return null;
            return _hoveredNode.Object != null && _flow.TacticMap.TryFindCharacterOnNode(_hoveredNode.Object, out var character) ? character : null;
        }
        
        private void DrawUnitRange(CharacterInstance unit, bool currentDirectionOnly) {
            // Units without a cached range add nothing.
            if (unit == null || !_unitsRangeCache.TryGetRange(unit, out var range)) return;
            if (currentDirectionOnly) {
                var origin = unit.CurrentNode;
                var direction = unit.CurrentDirection;
                using (PoolableList<Node>.Pool(out var allAoeNodes)) {
                    // An AoE node is kept only if its direction from the unit's node equals the
                    // unit's current direction, so the range in other directions is dropped.
                    range.FillAttackAoeWithOrigin(origin, allAoeNodes);
                    foreach (var node in allAoeNodes) {
                        if (node.DirectionFromNotAligned(origin) == direction) {
                            Cache.Add(node);
                        }
                    }
                }
            }
            else {
                // Without the direction filter, the precomputed aoeNodes are added as they are.
                Cache.AddRange(range.aoeNodes);
            }
        }
        
        private void Draw() {
            foreach (var node in Cache) {
                // Nodes missing from the map's node hash are skipped unless _showVirtualNodes is
                // set.
                if (_showVirtualNodes || _flow.TacticMap.NodesHash.Contains(node))
                    Draw(node, _view);
            }
        }
        
    }
    
}
