/*
 * Defines one vehicle list entry by closing the generic controller item over VehicleInstance, its
 * reference type, its element base and VehicleInstanceUI.
 */
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [AddComponentMenu("ValleLia/" + nameof(TacticMap) + "/UI/" + nameof(VehicleInstanceUIControllerItem))]
    internal class VehicleInstanceUIControllerItem :
        UIControllerItem<VehicleInstance, VehicleInstanceReference, VehicleInstanceUiElement, VehicleInstanceUI>
    {
    }
}
