/*
 * Paints the selected special action's range on the map in three tiers: nodes in the area of
 * effect, valid targets, and plain range nodes. Draw merges range nodes and AoE nodes into one
 * hash set so that each node is painted once. GetPainter picks a view by that priority, and
 * actions in the positive-effect list get a separate AoE view.
 */
using Rentetor.Tools;
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    class SpecialActionRangeView : SubGraphPainter
    {
        [SerializeField] private SpecialActionContextReference _context;
        [SerializeField] private PainterView _rangeView;
        [SerializeField] private PainterView _validTargetView;
        [SerializeField] private PainterView _effectAoeView;
        
        [SerializeField] private PainterView _positiveEffectAoeView;
        [SerializeField] private SpecialActionProxyList _positiveEffectActions;

        protected override bool NeedsRedraw(Node target) => true;

        internal void Draw(List<Node> nodes, List<Node> validTargets)
        {
            // Removes the previous painting first so that nodes no longer in range are not left
            // drawn.
            Clear();
            using (GetAoe(validTargets, out var aoes))
            {
                using (PoolableHashSet<Node>.Pool(out var concats))
                {
                    concats.AddRange(nodes);
                    concats.AddRange(aoes);
                    
                    foreach (var node in concats)
                    {
                        var painter = GetPainter(node, validTargets, aoes);
                        if (painter != null)
                        {
                            Draw(node, painter);
                        }
                    }
                }
            }
        }

        private PoolableList<Node> GetAoe(List<Node> validTargets, out List<Node> aoe)
        {
            var list = PoolableList<Node>.Pool(out aoe);
            var context = _context.SafeGetObject();
            // The AoE is filled only when the context's current target is among the valid targets
            // passed in; otherwise it stays empty and nothing is painted as effect.
            if (context != null && validTargets.Contains(context.targetNode))
            {
                context.selectedSpecialAction.FillAoe(context, aoe);
            }

            return list;
        }

        private PainterView GetPainter(Node node, List<Node> validTargets, List<Node> aoe)
        {
            // AoE takes priority over a valid target, and a valid target takes priority over plain
            // range.
            if (aoe.Contains(node))
            {
                var action = _context.Safe()?.Object?.selectedSpecialAction;
                if (_positiveEffectActions.IsNotNull() && _positiveEffectActions.Contains(action))
                {
                    return _positiveEffectAoeView;
                }
                
                return _effectAoeView;
            }

            if (validTargets.Contains(node))
            {
                return _validTargetView;
            }
            
            return _rangeView;
        }
    }
}
