/*
 * Paints the area of effect of the selected special action. The action fills a pooled node list
 * from the context, and each node is drawn with the configured painter before the list goes back
 * to the pool.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.SpecialActions;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    internal class NanitesCloudAoePreview : SpecialActionPreview
    {
        [SerializeField]
        private PainterView _painter;

        protected override void OnDrawSpecialAction(SAContext context, Node target, List<Node> validTargets)
        {
            using (PoolableList<Node>.Pool(out List<Node> nodes))
            {
                context.selectedSpecialAction.FillAoe(context, nodes);

                foreach (Node node in nodes)
                {
                    Draw(node, _painter);
                }
            }
        }
    }
}
