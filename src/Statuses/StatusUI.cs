/*
 * Selectable UI bound to statuses through StatusReference and StatusUiElement. It adds no members.
 */
using Rentetor.Tools.GUI;

namespace Rentetor.ValleLia.TacticMap.Statuses
{
    [UnityEngine.AddComponentMenu("ValleLia/Status/StatusUI")]

    public class StatusUI : SelectableUI<Status, StatusReference, StatusUiElement>
    {
    }
}
