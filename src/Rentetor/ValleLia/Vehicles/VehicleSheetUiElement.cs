using Rentetor.Tools.GUI;

namespace Rentetor.ValleLia.Vehicles
{
    /// <summary>
    /// Base of the parts of a vehicle sheet view.
    /// </summary>
    public abstract class VehicleSheetUiElement : SelectableUiElement<VehicleSheet>
    {
    }
}
