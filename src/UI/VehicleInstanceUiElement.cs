/*
 * Common base for every vehicle view element, fixing the selectable element to VehicleInstance.
 */
using Rentetor.Tools.GUI;

namespace Rentetor.ValleLia.TacticMap.UI
{
    public abstract class VehicleInstanceUiElement : SelectableUiElement<VehicleInstance>
    {
    }
}
