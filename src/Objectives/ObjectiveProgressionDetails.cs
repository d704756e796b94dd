/*
 * Builds the progression details suffix for an objective by asking the mission objective formatter
 * for details and prefixing them with a configurable separator. When the formatter has no details,
 * it returns false and adds no separator. For example, details "2/3" with the default separator
 * become ": 2/3".
 */
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.Missions.UI;
using Rentetor.ValleLia.TacticMap.Flow;
using UnityEngine;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap.Objectives
{
    [CreateAssetMenu(fileName = "ObjectiveProgressionDetails", menuName = "ValleLia/TacticMap/Objectives/ObjectiveProgressionDetails")]
    internal class ObjectiveProgressionDetails : RentetorScriptableObject
    {
        [SerializeField] private MissionObjectiveFormatter _objectiveFormatter = null;
        [SerializeField] private string _separator = ": ";

        internal bool TryGetDetails(MissionObjective objective, out string? details)
        {
            if (!_objectiveFormatter.TryFormatDetails(objective, out details)) return false;

            details = _separator + details;
            return true;
        }
    }
}
