/*
 * Base type for views that override SetUp to draw from the selected character instance.
 */
using Rentetor.Tools.GUI;

namespace Rentetor.ValleLia.TacticMap.UI
{
    public abstract class CharacterInstanceUiElement : SelectableUiElement<CharacterInstance>
    { }
}
