using Rentetor.Tools.GUI;

namespace Rentetor.ValleLia.Reinforcement
{
    /// <summary>
    /// Base for elements that redraw from a reinforcement context.
    /// </summary>
    public abstract class ReinforcementUiElement : SelectableUiElement<ReinforcementContext>
    {
    }
}
