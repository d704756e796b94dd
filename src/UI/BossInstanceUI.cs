/*
 * Binds the generic selectable UI to boss instances, their reference type and their element base.
 */
using Rentetor.Tools.GUI;

namespace Rentetor.ValleLia.TacticMap.UI
{
    public class BossInstanceUI : SelectableUI<BossInstance, BossInstanceReference, BossInstanceUiElement>
    { }
}
