/*
 * An asset-backed list value of vehicle instances, created from the asset menu.
 */
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "VehicleInstanceList", menuName = "ValleLia/TacticMap/Vehicles/VehicleInstanceList")]
    public class VehicleInstanceList : Values.ListValue<VehicleInstance>
    {
    }
}
