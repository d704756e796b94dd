using Rentetor.Tools.GUI;
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.ValleLia.Vehicles
{
    /// <summary>
    /// A view of a vehicle sheet made of VehicleSheetUiElements.
    /// </summary>
    [AddComponentMenu("ValleLia/Vehicles/VehicleSheetUI")]
    public class VehicleSheetUI : SelectableUI<VehicleSheet, Reference<VehicleSheet>, VehicleSheetUiElement>
    {
    }
}
