/*
 * Abstract base for UI elements that display one weapon instance.
 */
using Rentetor.Tools.GUI;

namespace Rentetor.ValleLia.TacticMap.Weapons
{
    public abstract class WeaponInstanceUiElement : SelectableUiElement<WeaponInstance> { }
}
