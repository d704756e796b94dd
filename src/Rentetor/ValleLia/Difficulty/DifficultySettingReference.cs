using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.ValleLia.Difficulty
{
    /// <summary>
    /// Shared slot for the difficulty being played.
    /// </summary>
    [CreateAssetMenu(fileName = "DifficultySettingReference", menuName = "ValleLia/Difficulty/DifficultySettingReference")]
    public class DifficultySettingReference : Reference<DifficultySetting>
    {
    }
}
