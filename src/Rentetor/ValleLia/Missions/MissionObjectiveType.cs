using UnityEngine;

namespace Rentetor.ValleLia.Missions
{
    /// <summary>
    /// Kind of mission objective (kill the boss, survive X turns...); the objective computers
    /// answer for the types they know.
    /// </summary>
    [CreateAssetMenu(fileName = "MissionObjectiveType", menuName = "ValleLia/Missions/MissionObjectiveType")]
    public class MissionObjectiveType : RentetorScriptableObject
    {
    }
}
