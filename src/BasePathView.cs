/*
 * Base for path overlays: Draw always clears the painter first, then passes a path list that is
 * neither null nor empty to the subclass's DrawPath.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;

namespace Rentetor.ValleLia.TacticMap
{
    public abstract class BasePathView : SubGraphPainter
    {
        public void Draw(List<PathContext> paths)
        {
            Clear();
            if (!paths.IsNullOrEmpty())
                DrawPath(paths);
        }
        protected abstract void DrawPath(List<PathContext> paths);
        protected override bool NeedsRedraw(Node target) => false;
    }
}
