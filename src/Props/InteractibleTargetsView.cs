/*
 * Marks the valid targets of the current interactible context, but only while no attack is being
 * drawn. Cache and DrawingAttack keep what the last FetchAndDraw saw, so NeedsRedraw can tell when
 * the context disappears, switches attack mode or offers other targets.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Props
{
    [AddComponentMenu("ValleLia/TacticMap/View/" + nameof(InteractibleTargetsView))]
    internal class InteractibleTargetsView : SubGraphPainter
    {
        [SerializeField] private InteractibleContextReference _context;
        [SerializeField] private PainterView _painter;
        
        private bool DrawingAttack { get; set; }
        
        private PoolableList<Node> Cache { get; } = PoolableList<Node>.Pool();

        private void OnDestroy() => Cache.Free();
        
        protected override bool NeedsRedraw(Node target)
        {
            // With no context, a redraw is needed only to wipe targets still cached; otherwise a
            // change of attack mode or of target list triggers one.
            return !_context.HasValue
                ? !Cache.List.IsNullOrEmpty()
                : DrawingAttack != _context.Object.DrawingAttack
                    || !Cache.List.Identical(_context.Object.ValidTargets);
        }

        internal override void FetchAndDraw()
        {
            InteractibleContext next = _context.SafeGetObject();
            // Recorded before the early return so a switch into attack mode is still seen by the
            // next NeedsRedraw.
            DrawingAttack = next?.DrawingAttack ?? false;
            
            if (next == null || next.ValidTargets.IsNullOrEmpty() || next.DrawingAttack) return;
            
            Cache.List.AddRangeNotNullNoDuplicate(_context.Object.ValidTargets);
            foreach (Node node in _context.Object.ValidTargets)
                Draw(node, _painter);
        }
        
        protected override void OnClear()
        {
            DrawingAttack = false;
            Cache.List.Clear();
        }
    }
}
