/*
 * Paints an attack's area of effect. AoE and extra nodes go through the main painter and into a
 * cache, then destructible AoE nodes that are not in that cache go through a second painter. The
 * cache also drives redraw checks and is emptied in OnClear.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using Rentetor.Tools.Extensions;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [AddComponentMenu("ValleLia/TacticMap/View/AoeView")]
    internal class AoeView : AttackView
    {
        internal PainterView DestructibleAoePainter => _destructibleAOEsView;

        [SerializeField] PainterView _view = null;
        [SerializeField] PainterView _destructibleAOEsView = null;
        [SerializeField] SpecialActionRangeView _specialActionRange = null;

        List<Node> Cache => _cache ??= new(500);
        List<Node> _cache = null;

        protected override bool NeedsRedraw(AttackContext attack)
        {
            // Redraws only when the pooled AoE and extra nodes differ from the cached ones, as
            // judged by Identical.
            using (attack.PoolAoeAndExtras(out var nodes))
            {
                return ! Cache.Identical(nodes);
            }
        }

        internal override void DrawAttack(AttackContext attack)
        {
            if (attack == null) return;

            // Cache is only appended to here and only emptied in OnClear, so it holds every node
            // drawn since the last clear.
            using (attack.PoolAoeAndExtras(out var nodes))
                Cache.AddRange(nodes);

            foreach (var node in Cache)
            {
                Draw(node, _view);
                _specialActionRange.Clear(node);
            }

            using (PoolableList<Node>.Pool(out var destructibleAOEs))
            {
                foreach (var aoe in attack.DestructibleAOEs)
                    destructibleAOEs.AddRangeNotNullNoDuplicate(aoe.AoeContext.Nodes);
                // Nodes already drawn as AoE are removed, so a node shared with a destructible AoE
                // is painted only by the main painter.
                destructibleAOEs.RemoveRange(Cache);

                foreach (var node in destructibleAOEs)
                    Draw(node, _destructibleAOEsView);
            }
        }
        protected override void OnClear()
        {
            base.OnClear();

            Cache.Clear();
        }
    }
}
