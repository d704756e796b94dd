/*
 * Asset holding a list of statuses, created from the editor asset menu.
 */
using Values;
using UnityEngine;
namespace Rentetor.ValleLia.TacticMap.Statuses
{
    [CreateAssetMenu(fileName = "Status.list.asset", menuName = "ValleLia/Statuses/StatusList")]
    public class StatusList : ListValue<Status> { };
}
