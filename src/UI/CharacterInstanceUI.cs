/*
 * Binds the generic selectable UI to character instances, their reference type and their element
 * base.
 */
using Rentetor.Tools.GUI;

namespace Rentetor.ValleLia.TacticMap.UI
{
    public class CharacterInstanceUI : SelectableUI<CharacterInstance, CharacterInstanceReference, CharacterInstanceUiElement>
    { }
}
