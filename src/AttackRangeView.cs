/*
 * Paints an attack's range nodes, except nodes that belong to the current special action's range
 * or valid targets. The cached range lets a later draw be skipped when the range has not changed.
 */
namespace Rentetor.ValleLia.TacticMap {
    using System.Collections.Generic;
    using System.Linq;
    using Rentetor.ValleLia.Pathfinding;
    using UnityEngine;
    
    [AddComponentMenu("ValleLia/TacticMap/View/AttackRangeView")]
    internal class AttackRangeView : AttackView {
        
        [SerializeField]
        private PainterView _view;
        [SerializeField]
        private SpecialActionContextReference _saContext;
        private List<Node> _cache;
        private List<Node> Cache => _cache ??= new List<Node>(500);
        
        /// <summary>
        /// An attack whose range nodes are identical to the cache skips the redraw.
        /// </summary>
        protected override bool NeedsRedraw(AttackContext attack) =>
            base.NeedsRedraw(attack)
            || !attack.RangeContext.Nodes.Identical(Cache);
        
        internal override void DrawAttack(AttackContext attack) {
            var range = attack.RangeContext;
            // During a special action the cache is not refilled, so only nodes already cached are
            // drawn.
            if (!Context.isSpecialAction) Cache.AddRange(range.Nodes);
            foreach (var node in Cache) if (!IsInSaContext(node)) Draw(node, _view);
        }
        
        protected override void OnClear() {
            base.OnClear();
            Cache.Clear();
        }
        
        private bool IsInSaContext(Node node) {
            if (_saContext.IsNull() || !_saContext.HasValue) return false;
            return _saContext.Object.range.Contains(node) || _saContext.Object.validTargets.Contains(node);
        }
        
    }
    
}
