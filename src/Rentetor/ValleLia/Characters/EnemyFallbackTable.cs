using System;
using System.Collections.Generic;
using Rentetor.ValleLia.LevelBuilding;
using UnityEngine;

namespace Rentetor.ValleLia.Characters
{
    /// <summary>
    /// The enemy that spawns in place of another in a mission's biome. An enemy the table does not list spawns as
    /// itself; a listed one spawns as its replacement for that biome, or for every biome (Always).
    /// </summary>
    [CreateAssetMenu(fileName = "EnemyFallbackTable", menuName = "ValleLia/Characters/EnemyFallbackTable")]
    public class EnemyFallbackTable : RentetorScriptableObject
    {
        /// <summary>
        /// The replacements of one enemy, the first matching biome winning.
        /// </summary>
        [Serializable]
        public class Entry
        {
            [SerializeField] private EnemySheet _enemy;
            [SerializeField] private List<Fallback> _fallbacks = new List<Fallback>();

            public EnemySheet Enemy => _enemy;
            public List<Fallback> Fallbacks => _fallbacks;
        }

        /// <summary>
        /// The enemy spawned in one biome.
        /// </summary>
        [Serializable]
        public class Fallback
        {
            [SerializeField] private EBiome _biome = EBiome.Always;
            [SerializeField] private EnemySheet _enemy;

            public EBiome Biome => _biome;
            public EnemySheet Enemy => _enemy;
        }

        [SerializeField] private List<Entry> _entries = new List<Entry>();

        /// <summary>
        /// False when the enemy is listed but has no replacement for the biome.
        /// </summary>
        public bool TryGetEnemy(EnemySheet enemy, EBiome biome, out EnemySheet fallback)
        {
            foreach (var entry in _entries)
            {
                if (entry.Enemy != enemy)
                {
                    continue;
                }
                foreach (var candidate in entry.Fallbacks)
                {
                    if (candidate.Enemy != null && (candidate.Biome == EBiome.Always || candidate.Biome == biome))
                    {
                        fallback = candidate.Enemy;
                        return true;
                    }
                }
                fallback = null;
                return false;
            }
            fallback = enemy;
            return true;
        }
    }
}
