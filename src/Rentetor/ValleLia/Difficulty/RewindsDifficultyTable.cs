using Rentetor.ValleLia.Characteristics;
using UnityEngine;

namespace Rentetor.ValleLia.Difficulty
{
    [CreateAssetMenu(fileName = "RewindsDifficultyTable",
        menuName = "ValleLia/Difficulty/RewindsDifficultyTable")]
    public class RewindsDifficultyTable : DifficultyTable<RewindsDifficultyTable.Settings>
    {
        /// <summary>
        /// Checks if there are still some remaining uses
        /// </summary>
        /// <param name="uses">The number of rewinds the player performed during the mission</param>
        /// <param name="remaining">The number of rewinds the player has available in this mission</param>
        /// <returns>True if the player has rewinds available</returns>
        public bool HasUsesLeft(int uses, out int remaining)
        {
            // With no settings for the current difficulty, the player gets no rewinds.
            if (!TryGetSettings(out var settings))
            {
                remaining = 0;
                return false;
            }
            remaining = settings.rewindsPerMission - uses;
            // This clamps at zero when uses exceed the allowance. For example, 2 allowed and 3
            // used gives 0 remaining, not -1.
            remaining = Mathf.Max(remaining, 0);
            return remaining > 0;
        }

        [System.Serializable]
        public class Settings : GameplayDifficultySettings
        {
            public int rewindsPerMission = 2;
        }
    }
}
