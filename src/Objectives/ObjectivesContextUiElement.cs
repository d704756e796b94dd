/*
 * Declares the selectable objectives UI container and the abstract base class its elements derive
 * from.
 */
namespace Rentetor.ValleLia.TacticMap.Objectives
{
    using Rentetor.Tools.GUI;

    internal class ObjectivesContextUi : SelectableUI<ObjectivesContext, ObjectivesContextReference, ObjectivesContextUiElement> { }
    public abstract class ObjectivesContextUiElement : SelectableUiElement<ObjectivesContext> { }
}
