/*
 * Base type for UI elements whose SetUp receives a prisoner instance.
 */
using Rentetor.Tools.GUI;

namespace Rentetor.ValleLia.TacticMap.UI
{
    public abstract class PrisonerInstanceUiElement : SelectableUiElement<PrisonerInstance>
    {
    }
}
