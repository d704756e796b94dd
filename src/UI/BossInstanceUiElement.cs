/*
 * Base type for views that override SetUp to draw from the selected boss instance.
 */
using Rentetor.Tools.GUI;

namespace Rentetor.ValleLia.TacticMap.UI
{
    public abstract class BossInstanceUiElement : SelectableUiElement<BossInstance>
    { }
}
