/*
 * An asset holding one vehicle instance reference; CallUpdateCallback fires its change
 * notification without replacing the held object.
 */
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "VehicleInstanceReference", menuName = "ValleLia/TacticMap/Vehicles/VehicleInstanceReference")]
    public class VehicleInstanceReference : Reference<VehicleInstance>
    {
        public override void SetObject(VehicleInstance obj)
        {
            base.SetObject(obj);
        }

        public void CallUpdateCallback()
        {
            InvokeOnChanged();
        }
    }
}
