/*
 * Gives the stat modifiers a boss receives at the current difficulty, scaled by how many regions
 * the player has finished. PoolModifiers starts from this table's settings, then applies the
 * boss's own BossSheetDifficultyTable if one is registered: Additive stacks its modifiers,
 * Override replaces the base ones, and Ignore leaves the base untouched. Each Settings entry keeps
 * one Modifiers set per completed-region count.
 */
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.Difficulty
{
    [CreateAssetMenu(fileName = "BossDifficultyTable",
        menuName = "ValleLia/Difficulty/BossDifficultyTable")]
    public class BossDifficultyTable : DifficultyTable<BossDifficultyTable.Settings>
    {
        [Space(10.0f), Header("Overrides")]
        [SerializeField] private string _overridesFolder = null;
        [SerializeField] private SerializedBossTableDictionary _entries;

        /// <summary>
        /// The result comes from Modifiers.Pool and belongs to the caller. If the boss's override
        /// table has no settings for the current difficulty, only the base modifiers apply; if
        /// neither table has settings, the pooled object comes back with nothing added.
        /// </summary>
        public Modifiers PoolModifiers(BossSheet boss, int completedRegions)
        {
            Modifiers modifiers = Modifiers.Pool();
            if (TryGetSettings(out var settings))
            {
                modifiers.Add(settings.GetModifiers(completedRegions));
            }
            if (_entries.TryGetValue(boss, out var entry))
            {
                if (entry.GetSettings(out var overrideSettings))
                {
                    Modifiers overridesMods = overrideSettings.GetModifiers(completedRegions);
                    switch (entry.OverrideType)
                    {
                        case EnemySheetDifficultyTable.EOverrideType.Additive:
                            modifiers.Add(overridesMods);
                            break;
                        case EnemySheetDifficultyTable.EOverrideType.Override:
                            modifiers.Clear();
                            modifiers.Add(overridesMods);
                            break;
                    }
                }
            }
            return modifiers;
        }
        
        [System.Serializable]
        public class Settings : Difficulty.GameplayDifficultySettings
        {
            // This is ugly, but I need additionnal versatility, and this is the simplest way
            public Modifiers firstRegion;
            public Modifiers secondRegion;
            public Modifiers thirdRegion;
            public Modifiers fourthRegion;

            /// <summary>
            /// Maps 0 to 3 completed regions onto the four fields; any other count, negatives or 4
            /// and above included, falls back to firstRegion, so 2 gives thirdRegion and 5 gives
            /// firstRegion.
            /// </summary>
            public Modifiers GetModifiers(int completedRegions)
            {
                switch (completedRegions)
                {
                    case 0:
                        return firstRegion;
                    case 1:
                        return secondRegion;
                    case 2:
                        return thirdRegion;
                    case 3:
                        return fourthRegion;
                    default:
                        return firstRegion;
                }
            }
        }

        /// <summary>
        /// Key-value pair type that lets the serialized dictionary below map each BossSheet to its
        /// override table.
        /// </summary>
        [System.Serializable]
        private class BossTable : Pair<BossSheet, BossSheetDifficultyTable> { }
        
        [System.Serializable]
        private class SerializedBossTableDictionary : SerializedDictionary<BossSheet, BossSheetDifficultyTable, BossTable> { }
    }
}
