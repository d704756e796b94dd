/*
 * Selectable UI that displays one special action context.
 */
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    public class SpecialActionUI : SelectableUI<SpecialActionUiContext, SpecialActionUiContextReference, SpecialActionUiElement>
    {}
}
