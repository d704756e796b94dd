/*
 * A list asset of node ranges, created from the asset menu, with Ranges giving private access to
 * the stored list.
 */
using System.Collections.Generic;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "NodeRangeList", menuName = "ValleLia/TacticMap/NodeRangeList")]
    public class NodeRangeList : ListValue<NodeRange>
    {
        private List<NodeRange> Ranges => GetValue;
    }
}
