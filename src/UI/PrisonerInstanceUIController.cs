/*
 * Lists the prisoners from the available-prisoner list and reuses pooled item behaviours for the
 * rows.
 */
using System;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [AddComponentMenu("ValleLia/TacticMap/UI/PrisonerInstanceUIController")]
    internal class PrisonerInstanceUIController : ListUIController<PrisonerInstance, PrisonerInstanceUIControllerItem>
    {
        /// <summary>
        /// Concrete Serializable subclass of the generic pooler, so it can be set as a serialized
        /// field here. The count is passed unchanged to the base.
        /// </summary>
        [Serializable]
        protected class PrisonerInstanceUIControllerItemPooler : BehaviourPooler<PrisonerInstanceUIControllerItem>
        {
            public PrisonerInstanceUIControllerItemPooler(int count) : base(count)
            {
            }
        }

        [SerializeField] private PrisonerInstanceList _availablePrisoners;
        [SerializeField] private PrisonerInstanceUIControllerItemPooler _pooler;

        protected override ListValue<PrisonerInstance> DataSource => _availablePrisoners;
        protected override Pooler<PrisonerInstanceUIControllerItem> Pooler => _pooler;
    }
}
