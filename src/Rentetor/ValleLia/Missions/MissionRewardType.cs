using UnityEngine;

namespace Rentetor.ValleLia.Missions
{
    /// <summary>
    /// Kind of mission reward (experience, coins...), with the icon it is shown with.
    /// </summary>
    [CreateAssetMenu(fileName = "MissionRewardType", menuName = "ValleLia/Missions/MissionRewardType")]
    public class MissionRewardType : RentetorScriptableObject
    {
        [SerializeField] private Sprite _icon;

        public Sprite Icon => _icon;
    }
}
