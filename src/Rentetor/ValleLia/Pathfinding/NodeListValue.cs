using UnityEngine;
using Values;

namespace Rentetor.ValleLia.Pathfinding
{
    /// <summary>
    /// Shared list of nodes, e.g. the spawn points or the nodes a view excludes.
    /// </summary>
    [CreateAssetMenu(fileName = "NodeListValue", menuName = "ValleLia/Pathfinding/NodeListValue")]
    public class NodeListValue : ListValue<Node>
    {
        public int Count => GetValue.Count;
    }
}
