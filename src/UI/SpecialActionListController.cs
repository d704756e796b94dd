/*
 * Builds a list of controller items from the special action context list asset, taking the items
 * and the separators from two pools. The three overrides supply the data, the item pool and the
 * separator pool to the generic list controller.
 */
using System;
using Rentetor.Tools.GUI;
using UnityEngine;
using Pooler = Rentetor.Tools.Pooler<Rentetor.ValleLia.TacticMap.UI.SpecialActionControllerItem>;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [UnityEngine.AddComponentMenu("ValleLia/TacticMap/SpecialActions/SpecialActionListController")]
    public class SpecialActionListController : ListUIController<SpecialActionUiContext, SpecialActionControllerItem>
    {
        [SerializeField] private SpecialActionUiContextList _entries;

        [SerializeField] private ControllerItemPooler _pooler;

        [SerializeField] private Tools.TransformPooler _separatorPooler;

        protected override Values.ListValue<SpecialActionUiContext> DataSource => _entries;
        protected override Tools.Pooler<SpecialActionControllerItem> Pooler => _pooler;
        protected override Tools.Pooler<Tools.PoolableTransform> PoolerSeparator => _separatorPooler;
        /// <summary>
        /// A serializable nested pooler, so the item pool can be configured in the inspector; the
        /// count goes straight to the base constructor.
        /// </summary>
        [Serializable] private class ControllerItemPooler : Tools.BehaviourPooler<SpecialActionControllerItem>
        { private ControllerItemPooler(int count) : base(count) { } }
    }
}
