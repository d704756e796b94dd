/*
 * Asset holding a list collection of Status assets; all of its behavior comes from the base class.
 */
using Rentetor.Tools.Tables;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "StatusesTable", menuName = "ValleLia/Statuses/StatusesTable")]
    public class StatusesTable : ListCollectionAsset<Status>
    {
    }
}
