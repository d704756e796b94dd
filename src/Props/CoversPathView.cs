/*
 * Shows the same cover highlights as the attack preview, but while a movement path is previewed:
 * every covered node is drawn, with the shield-soldier sprite where a shield soldier provides the
 * cover. Cache remembers what was drawn, so NeedsRedraw asks for a redraw only once the covered
 * set changes, whatever the path target is.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Props
{
    [AddComponentMenu("ValleLia/TacticMap/View/" + nameof(CoversPathView))]
    internal class CoversPathView : BasePathView
    {
        private PoolableList<Node> Cache { get; } = PoolableList<Node>.Pool();
        
        [SerializeField] private Flow.TacticMapFlowManager _flow;
        [SerializeField] private Sprite _sprite;
        [SerializeField] private Sprite _shieldSoldierSprite;
        [SerializeField] private Damage.DamageReductionComputer _damageReduction;
        
        private void OnDestroy() => Cache.Free();
        
        protected override bool NeedsRedraw(Node target)
        {
            using (_damageReduction.PoolAllCoveredNodes(_flow.TacticMap, out List<Node> nodes))
                return !nodes.Identical(Cache.List);
        }

        protected override void DrawPath(List<PathContext> paths)
        {
            TacticMapGraph graph = _flow.TacticMap;
            if (graph == null) return;
            
            using (_damageReduction.PoolAllCoveredNodes(graph, out List<Node> nodes))
            using (_damageReduction.PoolNodesCoveredByShieldSoldier(graph, out List<Node> shieldSoldierCovered))
            {
                // Appended rather than replaced; OnClear empties Cache before the next DrawPath.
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
