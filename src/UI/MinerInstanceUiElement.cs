/*
 * Base type for UI elements whose SetUp receives a miner instance.
 */
using Rentetor.Tools.GUI;

namespace Rentetor.ValleLia.TacticMap.UI
{
    public abstract class MinerInstanceUiElement : SelectableUiElement<MinerInstance>
    {
    }
}
