using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;

namespace Rentetor.ValleLia.TacticMap
{
    // Fill an Aoe List of Nodes for game logic purposes.
    public interface IAoeProvider
    {
        /// <summary>
        /// Appends nodes to the given list.
        /// </summary>
        void FillAoe(SAContext context, List<Node> aoe);
    }
}
