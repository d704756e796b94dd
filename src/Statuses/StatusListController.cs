/*
 * A UI list controller for statuses. It takes its entries from a serialized status list and gets
 * item views and separators from two serialized poolers, which it exposes to the base class.
 */
using Rentetor.Tools;
using Rentetor.Tools.GUI;

namespace Rentetor.ValleLia.TacticMap.Statuses
{
    [UnityEngine.AddComponentMenu("ValleLia/Status/StatusListController")]

    public class StatusListController : ListUIController<Status, StatusControllerItem>
    {
        /// <summary>
        /// A non-generic pooler subclass that fixes the item type to StatusControllerItem, so a
        /// field of this type can be serialized and assigned in the inspector.
        /// </summary>
        [System.Serializable]
        private class ControllerItemPooler : BehaviourPooler<StatusControllerItem>
        {
            private ControllerItemPooler(int count)
                : base(count)
            {
            }
        }

        [UnityEngine.SerializeField] private StatusList _entries;

        [UnityEngine.SerializeField] private ControllerItemPooler _pooler;

        [UnityEngine.SerializeField] private TransformPooler _separatorPooler;

        protected override Values.ListValue<Status> DataSource { get { return _entries; } }

        protected override Pooler<StatusControllerItem> Pooler { get { return _pooler; } }

        protected override Pooler<PoolableTransform> PoolerSeparator { get { return _separatorPooler; } }
    }
}
