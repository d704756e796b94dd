using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.ValleLia.Missions
{
    /// <summary>
    /// Shared slot for a reward picked for the mission being played.
    /// </summary>
    [CreateAssetMenu(fileName = "MissionRewardReference", menuName = "ValleLia/Missions/MissionRewardReference")]
    public class MissionRewardReference : Reference<MissionReward>
    {
    }
}
