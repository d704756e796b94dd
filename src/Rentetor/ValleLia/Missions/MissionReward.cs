using UnityEngine;

namespace Rentetor.ValleLia.Missions
{
    /// <summary>
    /// A reward a completed objective gives: an amount of one kind.
    /// </summary>
    [CreateAssetMenu(fileName = "MissionReward", menuName = "ValleLia/Missions/MissionReward")]
    public class MissionReward : RentetorScriptableObject
    {
        [SerializeField] private MissionRewardType _rewardType;
        [SerializeField] private int _rewardAmount;

        public MissionRewardType RewardType => _rewardType;

        public int RewardAmount => _rewardAmount;
    }
}
