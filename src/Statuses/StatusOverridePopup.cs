/*
 * An asset that specializes the description override pooler for statuses shown by
 * StatusControllerItem. It adds no members.
 */
using Rentetor.Tools.GUI.Popups;

namespace Rentetor.ValleLia.TacticMap.Statuses
{
    [UnityEngine.CreateAssetMenu(fileName = "StatusOverridePopup.asset", menuName = "ValleLia/Statuses/StatusOverridePopup")]
    internal class StatusOverridePopup : DescriptionOverridePooler<Status, StatusControllerItem>
    {
    }
}
