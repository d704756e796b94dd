/*
 * Abstract base for the UI element that displays one selectable node range.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    public abstract class NodeRangeUIView : SelectableUiElement<NodeRange>
    {
    }
}
