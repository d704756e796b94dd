/*
 * Paints surge marks on single movement-range nodes, with both draw flags false, and never asks
 * for a redraw.
 */
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Path
{
    internal class MovementRangeSurgeView : SubGraphPainter
    {
        internal void Draw(Pathfinding.Node node, Sprite sprite, Color color, Material material = null)
        {
            Draw(node, sprite, false, false, color, material);
        }
        
        protected override bool NeedsRedraw(Pathfinding.Node target)
        {
            return false;
        }
    }
}
