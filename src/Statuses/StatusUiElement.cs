/*
 * An abstract selectable UI element for one status. It declares no members of its own.
 */
using Rentetor.Tools.GUI;

namespace Rentetor.ValleLia.TacticMap.Statuses
{
    [UnityEngine.AddComponentMenu("ValleLia/Statuses/StatusUiElement")]

    public abstract class StatusUiElement : SelectableUiElement<Status>
    {
    }
}
