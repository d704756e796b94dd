/*
 * Drives a list of prop UI items from the available-props list value. Item components come from a
 * serializable pool, and the base list controller reads both through the two overridden
 * properties.
 */
using System;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [AddComponentMenu("ValleLia/TacticMap/UI/PropUIController")]
    internal class PropUIController : ListUIController<Prop, PropUIControllerItem>
    {
        [SerializeField]
        private PropList _availableProps;
        [SerializeField]
        private PropUIControllerItemPooler _pooler;

        protected override Values.ListValue<Prop> DataSource => _availableProps;
        protected override Pooler<PropUIControllerItem> Pooler => _pooler;

        [Serializable]
        protected class PropUIControllerItemPooler : BehaviourPooler<PropUIControllerItem>
        {
            public PropUIControllerItemPooler(int count) : base(count) { }
        }
    }
}
