using Rentetor.Tools.GUI;

namespace Rentetor.ValleLia.Weapons.UI
{
    /// <summary>
    /// Base of the parts of a view that shows a weapon system.
    /// </summary>
    public abstract class WeaponSystemUiElement : SelectableUiElement<WeaponSystem>
    {
    }
}
