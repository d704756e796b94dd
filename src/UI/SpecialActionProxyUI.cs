/*
 * Selectable UI that displays a single special action proxy.
 */
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    public class SpecialActionProxyUI : SelectableUI<SpecialActionProxy, SpecialActionProxyReference, SpecialActionProxyUiElement>
    {}
}
