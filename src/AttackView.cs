/*
 * Base for attack painters: Draw repaints only when excluded nodes changed or the subclass reports
 * the attack changed, and clears first when the context asks.
 */
namespace Rentetor.ValleLia.TacticMap {
    using Rentetor.ValleLia.Pathfinding;
    using UnityEngine;
    
    internal abstract class AttackView : SubGraphPainter {
        
        internal abstract void DrawAttack(AttackContext attack);
        
        internal void Draw(AttackContext attack) {
            if (RequiresRedraw(attack)) {
                if (Context.clearAttack) Clear();
                DrawAttack(attack);
            }
        }
        
        internal bool RequiresRedraw(AttackContext attack) => ExcludedNodesChanged() || NeedsRedraw(attack);
        
        /// <summary>
        /// Per-node checks always pass, so the redraw decision is made per attack.
        /// </summary>
        protected override bool NeedsRedraw(Node target) => true;
        
        protected virtual bool NeedsRedraw(AttackContext attack) => true;
        
    }
    
}
