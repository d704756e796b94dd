/*
 * Shows the contexts of the context list asset as selectable items with separators between them,
 * and stores the picked context in the reference asset. Items and separators come from two pools,
 * and the generic selector handles the rest.
 */
using System;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [AddComponentMenu("ValleLia/TacticMap/SpecialActions/SpecialActionUiContextSelector")]
    public class SpecialActionUiContextSelector : Selector<SpecialActionUiContext, SpecialActionUiContextSelectorItem>
    {
        [SerializeField] private SpecialActionUiContextReference _selected;
        
        [SerializeField] private SpecialActionUiContextList _entries;

        [SerializeField] private SelectorItemPooler _pooler;

        [SerializeField] private TransformPooler _separatorPooler;

        protected override Values.ListValue<SpecialActionUiContext> DataSource => _entries;
        protected override Tools.References.Reference<SpecialActionUiContext> SelectedItem => _selected;
        protected override Tools.Pooler<SpecialActionUiContextSelectorItem> Pooler => _pooler;
        protected override Tools.Pooler<PoolableTransform> PoolerSeparator => _separatorPooler;

        /// <summary>
        /// Serializable nested pooler, so the item pool can be set in the inspector.
        /// </summary>
        [Serializable] private class SelectorItemPooler : BehaviourPooler<SpecialActionUiContextSelectorItem>
        { private SelectorItemPooler(int count) : base(count) { } }
    }
}
