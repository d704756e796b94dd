/*
 * Lists the miners from the available-miner list and reuses pooled item behaviours for the rows.
 */
using System;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [AddComponentMenu("ValleLia/TacticMap/UI/MinerInstanceUIController")]
    internal class MinerInstanceUIController : ListUIController<MinerInstance, MinerInstanceUIControllerItem>
    {
        /// <summary>
        /// Concrete, non-generic subclass marked Serializable, so the pooler can be a serialized
        /// field of this controller. The count goes straight to the base pooler.
        /// </summary>
        [Serializable]
        protected class MinerInstanceUIControllerItemPooler : BehaviourPooler<MinerInstanceUIControllerItem>
        {
            public MinerInstanceUIControllerItemPooler(int count) : base(count)
            {
            }
        }

        [SerializeField] private MinerInstanceList _availableMiners;
        [SerializeField] private MinerInstanceUIControllerItemPooler _pooler;

        protected override ListValue<MinerInstance> DataSource => _availableMiners;
        protected override Pooler<MinerInstanceUIControllerItem> Pooler => _pooler;
    }
}
