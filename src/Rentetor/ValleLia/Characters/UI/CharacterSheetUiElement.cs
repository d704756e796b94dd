using Rentetor.Tools.GUI;

namespace Rentetor.ValleLia.Characters.UI
{
    /// <summary>
    /// Base of the parts of a character sheet view.
    /// </summary>
    public abstract class CharacterSheetUiElement : SelectableUiElement<CharacterSheet>
    {
    }
}
