/*
 * Drives a pooled list of vehicle entries: the base list controller reads vehicles from the
 * serialized _availableVehicles list and takes entry components from _pooler, both handed over
 * through the two overrides.
 */
using System;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [AddComponentMenu("ValleLia/" + nameof(TacticMap) + "/UI/" + nameof(VehicleInstanceUIController))]
    internal class VehicleInstanceUIController : ListUIController<VehicleInstance, VehicleInstanceUIControllerItem>
    {
        [SerializeField] private VehicleInstanceList _availableVehicles;
        [SerializeField] private VehicleInstanceUIControllerItemPooler _pooler;

        protected override ListValue<VehicleInstance> DataSource => _availableVehicles;
        protected override Pooler<VehicleInstanceUIControllerItem> Pooler => _pooler;

        /// <summary>
        /// Concrete serializable pooler of entry components, so the serialized _pooler field can
        /// hold it with its initial count.
        /// </summary>
        [Serializable]
        protected class VehicleInstanceUIControllerItemPooler : BehaviourPooler<VehicleInstanceUIControllerItem>
        {
            public VehicleInstanceUIControllerItemPooler(int count) : base(count)
            {
            }
        }
    }
}
