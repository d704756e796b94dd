/*
 * An asset that references a single node range. CallUpdateCallback raises the reference's change
 * notification, so listeners refresh without a new object being set.
 */
using Rentetor.Tools.GUI;
using UnityEngine;
using ValueReference = Rentetor.Tools.References.Reference<Rentetor.ValleLia.TacticMap.NodeRange>;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "NodeRangeReference", menuName = "ValleLia/TacticMap/NodeRangeReference")]
    internal class NodeRangeReference : ValueReference
    {
        public override void SetObject(NodeRange obj)
        {
            base.SetObject(obj);
        }

        public void CallUpdateCallback()
        {
            InvokeOnChanged();
        }
    }
}
