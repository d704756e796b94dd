/*
 * Asset holding a reference to one status, created from the editor asset menu.
 */
using Rentetor.Tools.References;
using UnityEngine;
namespace Rentetor.ValleLia.TacticMap.Statuses
{
    [CreateAssetMenu(fileName = "Status.reference.asset", menuName = "ValleLia/Statuses/StatusReference")]
    public class StatusReference : Reference<Status> { };
}
