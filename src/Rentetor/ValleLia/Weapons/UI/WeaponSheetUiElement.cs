using Rentetor.Tools.GUI;

namespace Rentetor.ValleLia.Weapons.UI
{
    /// <summary>
    /// Base of the parts of a weapon sheet view.
    /// </summary>
    public abstract class WeaponSheetUiElement : SelectableUiElement<WeaponSheet>
    {
    }
}
