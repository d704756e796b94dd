/*
 * Binds the shared selectable UI to prisoner instances through a generic prisoner reference.
 */
using Rentetor.Tools.References;
using Rentetor.Tools.GUI;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class PrisonerInstanceUI : SelectableUI<PrisonerInstance, Reference<PrisonerInstance>, PrisonerInstanceUiElement>
    {
    }
}
