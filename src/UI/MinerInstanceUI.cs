/*
 * Binds the shared selectable UI to miner instances, their reference type and their elements.
 */
using Rentetor.Tools.GUI;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class MinerInstanceUI : SelectableUI<MinerInstance, MinerInstanceReference, MinerInstanceUiElement>
    {
    }
}
