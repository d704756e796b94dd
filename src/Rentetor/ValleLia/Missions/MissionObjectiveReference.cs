using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.ValleLia.Missions
{
    /// <summary>
    /// Shared slot for an objective picked for the mission being played.
    /// </summary>
    [CreateAssetMenu(fileName = "MissionObjectiveReference", menuName = "ValleLia/Missions/MissionObjectiveReference")]
    public class MissionObjectiveReference : Reference<MissionObjective>
    {
    }
}
