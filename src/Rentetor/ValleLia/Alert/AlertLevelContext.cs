using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.Alert
{
    /// <summary>
    /// The current alert level and, for each level, the shares of enemies of level 1, 2 and 3 the
    /// rooms spawn. A level past the table uses its last entry.
    /// </summary>
    [CreateAssetMenu(fileName = "AlertLevelContext", menuName = "ValleLia/Alert/AlertLevelContext")]
    public class AlertLevelContext : RentetorScriptableObject
    {
        [SerializeField] private int _alertLevel;
        [SerializeField] private List<LevelShares> _levels = new List<LevelShares>();

        /// <summary>
        /// Splits count enemies into levels by the shares of the current alert level: levels 2 and
        /// 3 get their rounded share, level 1 the rest. For example 5 enemies with shares 2, 2, 1
        /// give 2, 2 and 1. Without shares they are all level 1.
        /// </summary>
        public void GetEnemiesCountPerLevel(int count, ref int level1Count, ref int level2Count, ref int level3Count)
        {
            var shares = CurrentShares();
            int total = shares.level1 + shares.level2 + shares.level3;
            if (total <= 0)
            {
                level1Count = count;
                level2Count = 0;
                level3Count = 0;
                return;
            }

            level3Count = Mathf.RoundToInt(count * shares.level3 / (float)total);
            level2Count = Mathf.Min(Mathf.RoundToInt(count * shares.level2 / (float)total), count - level3Count);
            level1Count = count - level2Count - level3Count;
        }

        /// <summary>
        /// The lowest enemy level the current alert level spawns.
        /// </summary>
        public int MinEnemyLevel()
        {
            var shares = CurrentShares();
            if (shares.level1 > 0 || shares.level2 + shares.level3 <= 0)
            {
                return 1;
            }

            return shares.level2 > 0 ? 2 : 3;
        }

        private LevelShares CurrentShares()
        {
            if (_levels.Count == 0)
            {
                return new LevelShares { level1 = 1 };
            }

            return _levels[Mathf.Clamp(_alertLevel, 0, _levels.Count - 1)];
        }

        [Serializable]
        private class LevelShares
        {
            public int level1 = 1;
            public int level2;
            public int level3;
        }
    }
}
