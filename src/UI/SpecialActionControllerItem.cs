/*
 * Two controller items for special action contexts share one generic base; only the first is in
 * the component menu, and the second is the type the popup pooler holds.
 */
using Rentetor.Tools.GUI;
using Values;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [UnityEngine.AddComponentMenu("ValleLia/TacticMap/SpecialActions/SpecialActionControllerItem")]
    public class SpecialActionControllerItem : UIControllerItem<SpecialActionUiContext, SpecialActionUiContextReference, SpecialActionUiElement, SpecialActionUI>
    { }

    public class SpecialActionControllerUIItem : UIControllerItem<SpecialActionUiContext, SpecialActionUiContextReference, SpecialActionUiElement, SpecialActionUI>
    { }
}
