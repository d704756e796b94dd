/*
 * Wires the generic list controller to ability data: the base reads rows from the DataSource
 * asset, takes one controller item per row from the item pooler and separator transforms from the
 * separator pooler, all through the three overrides below.
 */
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Values;

namespace Rentetor.ValleLia.Abilities
{
    /// <summary>
    /// Shows a list of ability contexts, from the serialized list or from the items a view
    /// overrides it with.
    /// </summary>
    [UnityEngine.AddComponentMenu("ValleLia/Abilities/AbilityListUIController")]
    public class AbilityListUIController : ListUIController<AbilityContext, AbilityControllerItem>
    {
        /// <summary>
        /// A named, serializable subclass of the generic pooler, which the pooler field below
        /// holds.
        /// </summary>
        [System.Serializable]
        private class ControllerItemPooler : BehaviourPooler<AbilityControllerItem>
        {
            private ControllerItemPooler(int count)
                : base(count)
            {
            }
        }

        [UnityEngine.SerializeField] private AbilityList _entries;

        [UnityEngine.SerializeField] private ControllerItemPooler _pooler;

        [UnityEngine.SerializeField] private TransformPooler _separatorPooler;

        protected override ListValue<AbilityContext> DataSource { get { return _entries; } }

        protected override Pooler<AbilityControllerItem> Pooler { get { return _pooler; } }

        protected override Pooler<PoolableTransform> PoolerSeparator { get { return _separatorPooler; } }
    }
}
