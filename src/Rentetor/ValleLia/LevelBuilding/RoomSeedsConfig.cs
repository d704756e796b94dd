namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// What the rooms of a battle pick their spawn profiles and spawns from: the battle's seed, the
    /// campaign progress and the table of difficulties allowed for it.
    /// </summary>
    public struct RoomSeedsConfig
    {
        public int seed;
        public int completionCount;
        public int regionsWonInRunCount;
        public RoomProfileDifficultyTable difficultyTable;

        /// <summary>
        /// True when the table allows the difficulty for this progress (always without a table).
        /// </summary>
        public bool IsAllowed(RoomProfileDifficulty difficulty)
        {
            return difficultyTable == null || difficultyTable.IsAllowed(difficulty, completionCount, regionsWonInRunCount);
        }
    }
}
