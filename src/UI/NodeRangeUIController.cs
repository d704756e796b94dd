/*
 * Shows the available node ranges as pooled UI items. The controller reads its data from a node
 * range list and takes its items from a behaviour pooler, and each item binds one range to its
 * node range views.
 */
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [AddComponentMenu("ValleLia/TacticMap/UI/NodeRangeUIController")]
    internal class NodeRangeUIController : ListUIController<NodeRange, NodeRangeUIControllerItem>
    {
        [SerializeField] private NodeRangeList _availableNodeRanges;
        /// <summary>
        /// The list this controller reads its entries from.
        /// </summary>
        protected override ListValue<NodeRange> DataSource => _availableNodeRanges;

        [SerializeField] private NodeRangeUIControllerItemPooler _pooler;
        protected override Pooler<NodeRangeUIControllerItem> Pooler => _pooler;

        [System.Serializable]
        protected class NodeRangeUIControllerItemPooler : BehaviourPooler<NodeRangeUIControllerItem>
        {
            public NodeRangeUIControllerItemPooler(int count) : base(count)
            {

            }
        }
    }

    [AddComponentMenu("ValleLia/TacticMap/UI/NodeRangeUIControllerItem")]
    internal class NodeRangeUIControllerItem : UIControllerItem<NodeRange, NodeRangeReference, NodeRangeUIView, NodeRangeUI>
    {

    }
}
