/*
 * Base class for UI elements bound to a special action context.
 */
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    public abstract class SpecialActionUiElement : SelectableUiElement<SpecialActionUiContext>
    {
    }
}
