using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.ValleLia.Pathfinding
{
    /// <summary>
    /// Shared slot for one node, e.g. the hovered or the selected node.
    /// </summary>
    [CreateAssetMenu(fileName = "NodeReference", menuName = "ValleLia/Pathfinding/NodeReference")]
    public class NodeReference : Reference<Node>
    {
    }
}
