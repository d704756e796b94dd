using System;

namespace Rentetor.ValleLia.Difficulty
{
    /// <summary>
    /// Base of the settings a difficulty table holds for one difficulty.
    /// </summary>
    [Serializable]
    public class GameplayDifficultySettings
    {
        public DifficultySetting difficulty;
    }
}
