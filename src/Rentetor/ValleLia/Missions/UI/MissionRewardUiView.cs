using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Rentetor.ValleLia.Missions.UI
{
    /// <summary>
    /// Shows one mission reward: its amount and the icon of its kind; empty for no reward.
    /// </summary>
    [AddComponentMenu("ValleLia/Missions/UI/MissionRewardUiView")]
    public class MissionRewardUiView : MonoBehaviour
    {
        [SerializeField] private TMP_Text _amount;
        [SerializeField] private Image _icon;

        public void SetInstance(MissionReward reward)
        {
            if (_amount != null)
            {
                _amount.SetText(reward != null ? reward.RewardAmount.ToString() : string.Empty);
            }

            if (_icon != null)
            {
                _icon.sprite = reward != null && reward.RewardType != null ? reward.RewardType.Icon : null;
            }
        }
    }
}
