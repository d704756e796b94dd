using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// Which spawn profile difficulties a room may pick, by campaign progress: the entry used is
    /// the last one whose thresholds (campaign completions and regions won in the run) are both
    /// reached.
    /// </summary>
    [CreateAssetMenu(fileName = "RoomProfileDifficultyTable", menuName = "ValleLia/LevelBuilding/RoomProfileDifficultyTable")]
    public class RoomProfileDifficultyTable : RentetorScriptableObject
    {
        [SerializeField] private List<Entry> _entries = new List<Entry>();

        /// <summary>
        /// True when a profile of that difficulty may be picked; with no matching entry every
        /// difficulty is allowed.
        /// </summary>
        public bool IsAllowed(RoomProfileDifficulty difficulty, int completionCount, int regionsWonInRunCount)
        {
            Entry match = null;
            foreach (var entry in _entries)
            {
                if (completionCount >= entry.minCompletionCount && regionsWonInRunCount >= entry.minRegionsWonInRunCount)
                {
                    match = entry;
                }
            }

            return match == null || match.difficulties.Contains(difficulty);
        }

        [Serializable]
        private class Entry
        {
            public int minCompletionCount;
            public int minRegionsWonInRunCount;
            public List<RoomProfileDifficulty> difficulties = new List<RoomProfileDifficulty>();
        }
    }
}
