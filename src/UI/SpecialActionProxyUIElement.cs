/*
 * Base class for UI elements bound to a special action proxy.
 */
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    public abstract class SpecialActionProxyUiElement : SelectableUiElement<SpecialActionProxy>
    {
    }
}
