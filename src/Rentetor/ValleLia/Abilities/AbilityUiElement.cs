using Rentetor.Tools.GUI;

namespace Rentetor.ValleLia.Abilities
{
    /// <summary>
    /// Abstract, so every ability element needs a concrete subclass.
    /// </summary>
    public abstract class AbilityUiElement : SelectableUiElement<AbilityContext>
    {
    }
}
