/*
 * Selectable UI for node ranges, wired to the node range reference and view types.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    internal class NodeRangeUI : SelectableUI<NodeRange, NodeRangeReference, NodeRangeUIView>
    {
        
    }
}
