/*
 * Draws shield-soldier cover on every draw, then, if the hovered node holds a Cover module, the
 * nodes that cover protects. The view listens to the hovered-node reference, so each hover change
 * clears and redraws it, and NeedsRedraw always returns true. Listening is switched on in
 * FetchAndDraw and off in OnClear and OnDestroy.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Props
{
    [AddComponentMenu("ValleLia/TacticMap/View/" + nameof(CoversView))]
    internal class CoversView : SubGraphPainter
    {
        [SerializeField] private Flow.TacticMapFlowManager _flow;
        [SerializeField] private NodeReference _hoveredNode;
        [SerializeField] private Sprite _sprite;
        [SerializeField] private Sprite _shieldSoldierSprite;
        [SerializeField] private Damage.DamageReductionComputer _damageReduction;

        private System.Action _onNodeChangeCallback;
        /// <summary>
        /// Created once and reused, so every Register call hands over the same delegate instance
        /// for both subscribing and unsubscribing.
        /// </summary>
        private System.Action OnNodeChangeCallback => _onNodeChangeCallback ??= () => OnNodeChange();

        private void OnDestroy() => Register(false);

        private void Register(bool toggle) => _hoveredNode.Register(this, OnNodeChangeCallback, toggle);

        protected override bool NeedsRedraw(Node target) => true;

        internal override void FetchAndDraw()
        {
            // Done on every draw, so the listener is in place again after OnClear dropped it.
            Register(true);

            TacticMapGraph graph = _flow?.TilemapGraph?.Graph;
            Node hoveredNode = _hoveredNode.Object;
            using (_damageReduction.PoolNodesCoveredByShieldSoldier(graph, out List<Node> shieldSoldierCoveredNodes))
            {
                DrawNodes(shieldSoldierCoveredNodes, _shieldSoldierSprite);
                
                // Placed after the shield draw so those nodes still show when nothing is hovered.
                if (graph == null || hoveredNode == null) return;
                TryShowCover(graph, hoveredNode, shieldSoldierCoveredNodes);
            }
        }
        
        protected override void OnClear()
        {
            Register(false);
            base.OnClear();
        }

        private void OnNodeChange()
        {
            Clear();
            FetchAndDraw();
        }

        private void TryShowCover(TacticMapGraph graph, Node hoveredNode, List<Node> shieldSoldierCoveredNodes)
        {
            if (!graph.TryFindPropModule(hoveredNode, out Cover cover))
                return;
            
            using (PoolableList<Node>.Pool(out List<Node> coveredNodes))
            {
                cover.FillCoveredNodes(coveredNodes);

                // Shield-covered nodes were already drawn with their own sprite; removing them
                // keeps the plain sprite from being drawn over them.
                coveredNodes.RemoveRange(shieldSoldierCoveredNodes);
                
                DrawNodes(coveredNodes, _sprite);
            }
        }

        private void DrawNodes(List<Node> coveredNodes, Sprite sprite)
        {
            foreach (Node node in coveredNodes)
                Draw(node, sprite, false, false);
        }
    }
}
